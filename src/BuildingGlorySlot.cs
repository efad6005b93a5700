/*
 * Renders one benefit row in the glory upgrade list: the caller passes a benefit id with its
 * current and next values, and the row looks up the benefit's definition to name and format them,
 * hiding the next value and the arrow at max glory.
 */
using UnityEngine;
using Kingdoms;
using DB;

public class BuildingGlorySlot : MonoBehaviour
{
    [SerializeField]
    private UILabel _labelBenefitName;

    [SerializeField]
    private UILabel _labelCurBenefitValue;

    [SerializeField]
    private UILabel _labelNextBenefitValue;

    [SerializeField]
    private UISprite _spriteArrow;

    private long _benefitId;

    private float _curBenefitValue;

    private float _nextBenefitValue;

    private bool _isMaxGlory;

    public void SetData(long benefitId, float curBenefitValue, float nextBenefitValue, bool isMaxGlory)
    {
        _benefitId = benefitId;
        _curBenefitValue = curBenefitValue;
        _nextBenefitValue = nextBenefitValue;
        _isMaxGlory = isMaxGlory;

        UpdateUI();
    }

    private void UpdateUI()
    {
        PropertyDefinition benefitDefinition = ConfigManager.inst.DB_Properties[_benefitId];
        // When the id has no definition, the row falls back to a placeholder name and plain float
        // text instead of the definition's display format.
        string benefitName = benefitDefinition != null ? benefitDefinition.Name : "unknow";

        string curBenefitValueStr = benefitDefinition != null ? benefitDefinition.ConvertToDisplayString(_curBenefitValue) : _curBenefitValue.ToString();
        string nextBenefitValueStr = benefitDefinition != null ? benefitDefinition.ConvertToDisplayString(_nextBenefitValue) : _nextBenefitValue.ToString();

        _labelBenefitName.text = benefitName;
        _labelCurBenefitValue.text = curBenefitValueStr;
        _labelNextBenefitValue.text = nextBenefitValueStr;

        // At max glory only the current value stays visible.
        NGUITools.SetActive(_labelNextBenefitValue.gameObject, !_isMaxGlory);
        NGUITools.SetActive(_spriteArrow.gameObject, !_isMaxGlory);
    }
}
