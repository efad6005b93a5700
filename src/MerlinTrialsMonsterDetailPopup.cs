/*
 * Looks up the level row for the battle id, shows its name, picture and required stronghold level,
 * and asks MerlinTrialsHelper for the monster's status. That status picks the status text and
 * decides whether attacking is allowed. Attack closes this popup and opens the march dialog with
 * the same battle id, passing onBattleFinished on as that dialog's finish callback. Focus closes
 * the popup and hands the battle id to onFocus. The texture built in OnShow is released in OnHide.
 */
using System;
using UI;
using UnityEngine;

/// <summary>
/// Detail of one Merlin trials level monster: name, picture, required stronghold level and its
/// state; offers to attack it (march allocation) or to focus the map on it.
/// </summary>
public class MerlinTrialsMonsterDetailPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public long battleId;
        public Action<long> onFocus;
        /// <summary>
        /// Never called here; it is only forwarded to the march dialog.
        /// </summary>
        public Action<long> onBattleFinished;
    }

    public UILabel monsterName;
    public UITexture monsterTexture;
    public UILabel cityLevel;
    public UILabel status;
    public UIButton attackButton;

    private Parameter _param;
    private MerlinTrialsMainInfo _info;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        if (_param == null)
            return;
        _info = ConfigManager.inst.DB_MerlinTrialsMain.Get(_param.battleId);
        // With no config row, every label keeps its earlier text and the attack button keeps its
        // earlier state.
        if (_info == null)
            return;
        if (monsterName != null)
            monsterName.text = _info.LocName;
        if (monsterTexture != null)
            BuilderFactory.Instance.HandyBuild(monsterTexture, _info.MonsterImagePath, null, true, false);
        if (cityLevel != null)
            cityLevel.text = Utils.XLAT("id_stronghold_level", "0", _info.cityLevel);

        MerlinMonsterStatus monsterStatus = MerlinTrialsHelper.inst.GetMonsterStatus(_param.battleId);
        if (status != null)
        {
            switch (monsterStatus)
            {
                case MerlinMonsterStatus.defeated:
                    status.text = Utils.XLAT("trial_monster_defeated_status");
                    break;
                case MerlinMonsterStatus.locked:
                    status.text = Utils.XLAT("toast_trial_complete_previous_challenge");
                    break;
                // can_attack and any other status clear the text.
                default:
                    status.text = string.Empty;
                    break;
            }
        }
        if (attackButton != null)
            attackButton.isEnabled = monsterStatus == MerlinMonsterStatus.can_attack;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        if (monsterTexture != null)
            BuilderFactory.Instance.Release(monsterTexture);
    }

    public void OnAttackClick()
    {
        if (_param == null)
            return;
        // The status is read again at click time rather than reused from OnShow, so a locked level
        // shows the toast and the popup stays open.
        if (MerlinTrialsHelper.inst.GetMonsterStatus(_param.battleId) == MerlinMonsterStatus.locked)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_trial_complete_previous_challenge"), null, 3f, false);
            return;
        }
        UIManager.inst.ClosePopup(ID);
        UIManager.inst.OpenDlg("MerlinTrials/MerlinTrialsMarchAllocDlg", new MerlinTrialsMarchAllocDialog.Parameter()
        {
            battleId = _param.battleId,
            onBattleFinishCallback = _param.onBattleFinished
        }, true, true, true);
    }

    public void OnFocusClick()
    {
        // The popup closes before onFocus runs. onFocus receives the battle id so the caller knows
        // which monster to focus.
        UIManager.inst.ClosePopup(ID);
        if (_param != null && _param.onFocus != null)
            _param.onFocus(_param.battleId);
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
