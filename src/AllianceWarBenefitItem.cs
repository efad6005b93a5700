/*
 * Fills one benefit row with the property's name and its value formatted by that same property,
 * leaving both labels empty when no definition is given.
 */
using UnityEngine;
using I2.Loc;
public class AllianceWarBenefitItem : MonoBehaviour
{
    [SerializeField]
    private UILabel _labelPropertyName;
    [SerializeField]
    private UILabel _labelPropertyValue;

    public void SetData(PropertyDefinition benefitDefinination, double benefitValue)
    {
        _labelPropertyName.text = benefitDefinination != null ? benefitDefinination.Name : string.Empty;
        _labelPropertyValue.text = benefitDefinination != null ? benefitDefinination.ConvertToDisplayStringValue(benefitValue) : string.Empty;
    }
}
