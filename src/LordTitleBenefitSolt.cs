/*
 * Shows one benefit row, a property name and its formatted value, looked up in the property config
 * for the id given to SetData.
 */
using UnityEngine;

public class LordTitleBenefitSolt : MonoBehaviour
{
    [SerializeField] private UILabel _labelBenefitName;

    [SerializeField] private UILabel _labelBenefitValue;

    private int _benefitId = 0;
    private float _benefitValue = 0f;

    public void SetData(int benefitId, float benefitValue)
    {
        _benefitId = benefitId;
        _benefitValue = benefitValue;

        UpdateUI();
    }

    private void UpdateUI()
    {
        PropertyDefinition pd = ConfigManager.inst.DB_Properties[_benefitId];
        // With no property definition, the name falls back to a fixed placeholder and the value to
        // its raw ToString, so 0.5 shows as "0.5".
        string benefitName = pd != null ? pd.Name : "unknow";
        string benefitValue = pd != null ? pd.ConvertToDisplayString(_benefitValue, false, true) : _benefitValue.ToString();
        _labelBenefitName.text = benefitName;
        _labelBenefitValue.text = benefitValue;
    }
}
