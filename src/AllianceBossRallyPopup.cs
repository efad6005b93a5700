using UnityEngine;
using UI;
using DB;

/// <summary>
/// The summoned alliance portal boss ("Alliance/AllianceBossRallyPopup"): its name, level, troops
/// left and time left, and the rally against it (PVPController.RallyAllianceBoss). Shown while the
/// portal is open for rallies.
/// </summary>
public class AllianceBossRallyPopup : Popup
{
    public UITexture bossIcon;
    public UILabel bossName;
    public UILabel troopsLeft;
    public UILabel remainTime;
    public UIButton rallyButton;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        SetData();
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
        BuilderFactory.Instance.Release(bossIcon);
    }

    private void OnSecond(int serverTime)
    {
        SetData();
    }

    private void SetData()
    {
        AllianceBossData bossData = DBManager.inst.DB_AllianceBoss.GetAllianceBossData();
        AllianceBossInfo bossInfo = bossData != null ? ConfigManager.inst.DB_AllianceBoss.Get(bossData.BossId) : null;
        bool canRally = AllianceBuildUtils.GetAlliancePortalBossSummonState() == AlliancePortalData.BossSummonState.ACTIVATED_TO_RALLY;
        rallyButton.isEnabled = canRally;
        if (bossInfo == null)
        {
            bossName.text = string.Empty;
            troopsLeft.text = string.Empty;
            remainTime.text = string.Empty;
            return;
        }
        bossName.text = string.Format("Lv.{0} {1}", bossInfo.bossLevel, Utils.XLAT(bossInfo.name));
        BuilderFactory.Instance.HandyBuild(bossIcon, bossInfo.ImagePath, null, true, false, string.Empty);
        // Troops left as a share of the starting troops, e.g. 300 of 1200 gives 25.00%.
        float share = bossData.startTroopsCount > 0 ? (float)bossData.troopsCount / bossData.startTroopsCount : 0f;
        troopsLeft.text = string.Format("{0:0.00%}", share);
        remainTime.text = ActivityManager.Intance.GetPortalTimeStr();
    }

    /// <summary>
    /// Closes first, so the march screen the rally opens comes on top.
    /// </summary>
    public void OnRallyClick()
    {
        UIManager.inst.ClosePopup(ID, null);
        PVPController.RallyAllianceBoss();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
