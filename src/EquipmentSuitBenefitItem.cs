/*
 * Colours one suit benefit line with onColor or offColor, depending on whether the pieces worn
 * reach the tier's count; 3 worn of 4 needed stays in offColor.
 */
using UnityEngine;

/// <summary>
/// One benefit of an equipment suit tier: "(N pieces) benefit +value", lit when the pieces worn
/// reach the tier.
/// </summary>
public class EquipmentSuitBenefitItem : MonoBehaviour
{
    public UILabel requirement;
    public UILabel benefitName;
    public UILabel benefitValue;
    public Color onColor = Color.green;
    public Color offColor = Color.gray;

    public void SetData(Benefits.BenefitValuePair benefit, int numberRequired, int currentCount)
    {
        bool reached = currentCount >= numberRequired;
        Color color = reached ? onColor : offColor;
        if (requirement != null)
        {
            requirement.text = Utils.XLAT("equipment_suit_pieces_num", "0", numberRequired.ToString());
            requirement.color = color;
        }
        // With no benefit, the name and value are left empty while the requirement still shows.
        PropertyDefinition def = benefit != null ? ConfigManager.inst.DB_Properties[benefit.internalID] : null;
        if (benefitName != null)
        {
            benefitName.text = def != null ? def.Name : string.Empty;
            benefitName.color = color;
        }
        if (benefitValue != null)
        {
            benefitValue.text = def != null ? def.ConvertToDisplayString(benefit.value, false, true) : string.Empty;
            benefitValue.color = color;
        }
    }
}
