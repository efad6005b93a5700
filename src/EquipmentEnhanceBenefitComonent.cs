/*
 * Shows one enhancement benefit row. The data pairs the current-level value with the next-level
 * value, and nextLevel is null at max level. The component shows the property's name and icon, and
 * either the current value with the gain to the next level or the current value alone.
 */
using UnityEngine;


public class EquipmentEnhanceBenefitComponentData : IComponentData
{
    public Benefits.BenefitValuePair currentLevel;
    public Benefits.BenefitValuePair nextLevel;

    public EquipmentEnhanceBenefitComponentData(Benefits.BenefitValuePair currentLevel, Benefits.BenefitValuePair nextLevel)
    {
        this.currentLevel = currentLevel;
        this.nextLevel = nextLevel;
    }
}

public class EquipmentEnhanceBenefitComponent : ComponentRenderBase
{
    public UITexture icon;
    public UILabel descriptionLabel;
    public UILabel valueLabel;

    public override void Init()
    {
        EquipmentEnhanceBenefitComponentData benefitData = data as EquipmentEnhanceBenefitComponentData;

        descriptionLabel.text = benefitData.currentLevel.propertyDefinition.Name;

        if (benefitData.nextLevel != null)
        {
            // The gain is the difference of the two values; e.g. current 10 and next 15 shows the
            // text for 10 followed by the text for 5.
            valueLabel.text = benefitData.currentLevel.propertyDefinition.ConvertToDisplayString(benefitData.currentLevel.value, false, true) + benefitData.currentLevel.propertyDefinition.ConvertToDisplayString(benefitData.nextLevel.value - benefitData.currentLevel.value, true, true);
        }
        else
        {
            // With no next level, only the current value is shown.
            valueLabel.text = benefitData.currentLevel.propertyDefinition.ConvertToDisplayString(benefitData.currentLevel.value, true);
        }

        BuilderFactory.Instance.Build(icon, benefitData.currentLevel.propertyDefinition.ImagePath);
    }

    public override void Dispose()
    {
        BuilderFactory.Instance.Release(icon);
    }
}
