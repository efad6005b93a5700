/*
 * Renders one benefit row of an emblem: the property name, the level needed to unlock it, the
 * current value plus the gain to the next level when there is one, and the property icon, which
 * Dispose releases.
 */
using UICompnent;
using UnityEngine;

using DragonEmblemType = Benefits.BenefitValuePair;

public class DragonEmblemEnhanceBenefitComponent : ComponentRenderBase
{
    public UITexture icon;
    public UILabel descriptionLabel;
    public UILabel valueLabel;
    public UILabel tipLabel;

    public override void Init()
    {
        DragonEmblemEnhanceBenefitComponentData enhanceBenefit = this.data as DragonEmblemEnhanceBenefitComponentData;
        descriptionLabel.text = enhanceBenefit.currentLevel.propertyDefinition.Name;
        long unlockLevel = DragonEmblemManager.Instance.GetBenefitUnlockLevel(enhanceBenefit.emblemInfo.internalId, enhanceBenefit.index);
        // Passes the unlock level as the parameter named "0" of the localized text.
        tipLabel.text = Utils.XLAT("dragon_emblem_level_needed_subtitle", "0", unlockLevel.ToString());
        if (enhanceBenefit.nextLevel != null)
        {
            // Example: current 10 and next 15 shows 10 followed by the difference 5, the second
            // part formatted with the first flag set.
            valueLabel.text = enhanceBenefit.currentLevel.propertyDefinition.ConvertToDisplayString(enhanceBenefit.currentLevel.value, false, true)
                + enhanceBenefit.currentLevel.propertyDefinition.ConvertToDisplayString(enhanceBenefit.nextLevel.value - enhanceBenefit.currentLevel.value, true, true);
        }
        else
        {
            // With no next level, only the current value shows.
            valueLabel.text = enhanceBenefit.currentLevel.propertyDefinition.ConvertToDisplayString(enhanceBenefit.currentLevel.value, true, true);
        }

        BuilderFactory.Instance.Build(icon, enhanceBenefit.currentLevel.propertyDefinition.ImagePath, null, true, false, true, string.Empty);
    }

    public override void Dispose()
    {
        BuilderFactory.Instance.Release(icon);
    }

}
