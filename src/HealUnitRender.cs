/*
 * Shows one wounded troop type as a row and lets the player pick how many to heal. Init binds the
 * row to a shared HealTroopInfo, shows the unit icon, name and tier, and sets a progress bar from
 * the healing count up to the wounded total. Moving the bar writes the new value straight into
 * that HealTroopInfo and then raises onValueChanged. This lets the dialog recompute costs from the
 * same object.
 */
using System;
using UI;
using UnityEngine;

public class HealUnitRender : MonoBehaviour
{
    public Action<HealUnitRender> onValueChanged;
    public Icon unitIcon;
    public StandardProgressBar progressBar;
    public UILabel totalCountLabel;
    public UIButton disMissBtn;

    private HealTroopInfo info;
    private Unit_StatisticsInfo unit;

    public void Init(HealTroopInfo info)
    {
        this.info = info;

        unit = ConfigManager.inst.DB_Unit_Statistics.GetData(info.ID);

        progressBar.Init(info.healing, info.total);
        // The handler is added with +=, so each Init call on the same row adds one more
        // subscription.
        progressBar.onValueChanged += OnProgressBarValueChange;

        unitIcon.FeedData(new IconData(unit.Troop_ICON, new string[] { Utils.XLAT(unit.Troop_Name_LOC_ID), Utils.GetRomaNumeralsBelowTen(unit.Troop_Tier) }));
        totalCountLabel.text = "/" + info.total.ToString();
    }

    /// <summary>
    /// Write-only. False locks both the bar and the dismiss button, which is how the dialog freezes
    /// rows while a heal runs.
    /// </summary>
    public bool IsEnable
    {
        set
        {
            progressBar.Enabled(value);
            disMissBtn.isEnabled=value;
        }
    }

    public void Dispose()
    {
        unitIcon.Dispose();
    }

    public void OnDismissBtnClick()
    {
        DissmissHealTroopPopup popup = UIManager.inst.OpenPopup("DissmissHealTroopPopup", null) as DissmissHealTroopPopup;
        popup.Init(info, DissmissHealTroopPopup.HospitalType.CityHospital);
    }

    public long CurrenCount
    {
        get { return progressBar.CurrentCount; }
    }

    private void OnProgressBarValueChange(long count)
    {
        // Writing into the shared info is what makes the action panel's costs follow the bar.
        info.healing = count;
        if (onValueChanged != null)
        {
            onValueChanged(this);
        }
    }
}
