/*
 * Takes a battle id, looks up that level's config row, fills the labels and starts from the
 * config's initial march capacity while asking the server for the current capacity. The fight
 * button stays disabled until the server's reply reports a capacity above zero. A fight disables
 * the button again. On the combat reply it returns to the previous dialog, opens the report popup,
 * opens the level-complete popup if that applies, and then calls the opener's callback. OnOpen
 * must run before OnShow, because OnShow reads the parameter that OnOpen stores.
 */
using System;
using System.Collections;
using UI;
using UnityEngine;

/// <summary>
/// March screen of a Merlin trials level: the trial lends its troops up to the level's march
/// capacity ("Merlin:getCapacity"); fighting sends "Merlin:combat", then shows the war report, the
/// level-complete popup after the group's last battle, and tells the opener the battle is over.
/// </summary>
public class MerlinTrialsMarchAllocDialog : Dialog
{
    public class Parameter : Dialog.DialogParameter
    {
        public long battleId;
        /// <summary>
        /// Called with battleId after every combat reply, whether the fight was won or lost.
        /// </summary>
        public Action<long> onBattleFinishCallback;
    }

    public UILabel title;
    public UILabel monsterName;
    public UITexture monsterTexture;
    public UILabel capacity;
    public UILabel troopName;
    public UIButton fightButton;
    public MerlinTrialsTroopSlider troopSlider;

    private Parameter _param;
    private MerlinTrialsMainInfo _info;
    /// <summary>
    /// Shown capacity. OnShow seeds it from initMarchCapacity, and the server reply overwrites it
    /// when it carries a value.
    /// </summary>
    private long _capacity;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Without a Parameter nothing is filled and no capacity request is sent.
        if (_param == null)
            return;
        _info = ConfigManager.inst.DB_MerlinTrialsMain.Get(_param.battleId);
        if (title != null)
            title.text = Utils.XLAT("trial_march_title");
        if (_info != null)
        {
            if (monsterName != null)
                monsterName.text = _info.LocName;
            if (monsterTexture != null)
                BuilderFactory.Instance.HandyBuild(monsterTexture, _info.MonsterImagePath, null, true, false);
            _capacity = _info.initMarchCapacity;
            Unit_StatisticsInfo unit = ConfigManager.inst.DB_Unit_Statistics.GetData(_info.playerUnitId);
            if (troopName != null && unit != null)
                troopName.text = I2.Loc.ScriptLocalization.Get(unit.Troop_Name_LOC_ID, true);
        }
        UpdateCapacity();
        if (fightButton != null)
            fightButton.isEnabled = false;
        MerlinTrialsHelper.inst.RequestCapacityInfo(_param.battleId, OnCapacityLoaded);
    }

    private void OnCapacityLoaded(object data)
    {
        Hashtable table = data as Hashtable;
        // If the reply is not a Hashtable, the update is skipped and the config capacity stays.
        if (table != null)
            DB.DatabaseTools.UpdateData(table, "capacity", ref _capacity);
        // Unity's overloaded equality makes this true once the dialog has been destroyed, so a
        // late reply never touches destroyed widgets. _capacity is still written before this
        // check.
        if (this == null)
            return;
        UpdateCapacity();
        if (fightButton != null)
            fightButton.isEnabled = _capacity > 0;
    }

    private void UpdateCapacity()
    {
        if (capacity != null)
            capacity.text = Utils.FormatThousands(_capacity.ToString());
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        if (monsterTexture != null)
            BuilderFactory.Instance.Release(monsterTexture);
    }

    public void OnFightClick()
    {
        if (_param == null)
            return;
        // Both values are copied into locals, so the reply handler uses the values from the moment
        // of the click.
        long battleId = _param.battleId;
        Action<long> finished = _param.onBattleFinishCallback;
        if (fightButton != null)
            fightButton.isEnabled = false;
        MerlinTrialsHelper.inst.RequestCombat(battleId, (response) =>
        {
            Hashtable table = response as Hashtable;
            bool win = false;
            Hashtable detail = null;
            // A response that is not a Hashtable counts as a loss with no report.
            if (table != null)
            {
                DB.DatabaseTools.UpdateData(table, "win", ref win);
                detail = table["detail"] as Hashtable;
            }
            if (win)
                MerlinTrialsHelper.inst.UpdateLastNumber(battleId);

            UIManager.inst.BackToPreDlg();
            if (detail != null)
            {
                UIManager.inst.OpenPopup("MerlinTrials/MerlinTrialsWarReportPopup", new MerlinTrialsWarReportPopup.Parameter
                {
                    winWar = win,
                    mailData = detail,
                });
            }
            // If no config row matched, _info is null and the level-complete popup is skipped even
            // after the group's last battle.
            if (win && MerlinTrialsHelper.inst.IsLastBattleOfGroup(battleId) && _info != null)
            {
                UIManager.inst.OpenPopup("MerlinTrials/MerlinTrialsLevelCompletePopup", new MerlinTrialsLevelCompletePopup.Parameter
                {
                    groupId = _info.trialId,
                });
            }
            // Runs on both outcomes, after any popups have been opened.
            if (finished != null)
                finished(battleId);
        });
    }

    public void OnBackClick()
    {
        UIManager.inst.BackToPreDlg();
    }
}
