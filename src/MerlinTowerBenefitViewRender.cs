/*
 * Shows one benefit's name and value from a BenefitViewData record.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public class MerlinTowerBenefitViewRender : MonoBehaviour
{
    [SerializeField] private UILabel _labelBenefitName;
    [SerializeField] private UILabel _labelBenefitValue;
    
    private int _benefitId;
    private float _benefitValue;

    private BenefitViewData data;

    /// <summary>
    /// A null record is ignored and the previous display stays.
    /// </summary>
    public void SetData(BenefitViewData data)
    {
        if(data == null)
            return;

        this.data = data;
        UpdateUI();
    }

    private void UpdateUI()
    {
        // MarchCapacity inserts the raw value, unformatted, into the localized name and leaves the
        // value label untouched; other types fill both labels, formatting the value by the
        // record's format.
        if(data.type == (int)MerlinTowerBenefitItemRender.BenefitType.MarchCapacity)
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", data.benefitValue.ToString());
            _labelBenefitName.text = ScriptLocalization.GetWithPara(data.benefitName, para, true);
        }
        else
        {
            _labelBenefitName.text = data.benefitName;
            _labelBenefitValue.text = Utils.GetBenefitValueString(data.format, data.benefitValue);
        }
    }
}
