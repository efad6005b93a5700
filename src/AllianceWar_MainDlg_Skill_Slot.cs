using System;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// Base of the altar spell rows of the alliance war dialog: shows one alliance spell (name, icon,
/// donated power, charge time), opens its info on the button and refreshes every second while
/// shown. The attack, defense and benefit rows derive from it (file AllianceWar_MainDlg_Skill_Slot.cs).
/// </summary>
public class AllianceWar_MainDlg_Skill_Slot : MonoBehaviour
{
    [Serializable]
    protected class Panel
    {
        public UILabel skillName;
        public UITexture skillIcon;
        public UIButton BT_Skill;
        public UIButton BT_PowerUp;
        public UIProgressBar powerProgress;
        public UILabel powerText;
        public UIProgressBar chargingTimeProgress;
        public UILabel chargingTimeText;
    }

    protected class Data
    {
        public bool dataExist;
        public AllianceMagicData magic;
        public TempleSkillInfo skillInfo;
    }

    [SerializeField]
    protected Panel panel = new Panel();

    protected Data _data = new Data();

    /// <summary>
    /// Shows the given spell record (null shows the empty row).
    /// </summary>
    public virtual void Setup(AllianceMagicData magic)
    {
        _data.magic = magic;
        _data.skillInfo = magic != null ? ConfigManager.inst.DB_TempleSkill.GetById(magic.ConfigId) : null;
        _data.dataExist = magic != null && _data.skillInfo != null;

        if (panel.skillName != null)
            panel.skillName.text = _data.dataExist ? _data.skillInfo.Name : string.Empty;
        if (panel.skillIcon != null && _data.dataExist)
            BuilderFactory.Instance.HandyBuild(panel.skillIcon, _data.skillInfo.IconPath, null, true, false);
        if (panel.BT_Skill != null)
            panel.BT_Skill.isEnabled = _data.dataExist;
        OnSecond(NetServerTime.inst.ServerTimestamp);
    }

    public virtual void OnSkillButtonClick()
    {
        if (!_data.dataExist)
            return;
        UIManager.inst.OpenPopup("Alliance/DragonAltarSkillInfoPopup", new SkillInfoPopup.Parameter()
        {
            itemId = _data.skillInfo.internalId,
            attackingAllianceId = _data.magic.AllianceId
        });
    }

    /// <summary>
    /// Charge progress of the spell: the share of its donation time that has passed.
    /// </summary>
    public virtual void OnSecond(int serverTime)
    {
        if (!_data.dataExist)
            return;
        int time = (int)_data.magic.TimerEnd - serverTime;
        if (time > 0 && _data.skillInfo.DonationTime > 0)
        {
            if (panel.chargingTimeProgress != null)
                panel.chargingTimeProgress.value = 1 - (float)time / _data.skillInfo.DonationTime;
            if (panel.chargingTimeText != null)
                panel.chargingTimeText.text = string.Format("{0} {1}", Utils.XLAT("alliance_altar_charge_time_remaining"), Utils.FormatTime1(time));
        }
        else
        {
            if (panel.chargingTimeProgress != null)
                panel.chargingTimeProgress.value = 1;
            if (panel.chargingTimeText != null)
                panel.chargingTimeText.text = string.Empty;
        }
    }

    private void OnSecondTick(int delta)
    {
        OnSecond(NetServerTime.inst.ServerTimestamp);
    }

    protected virtual void OnEnable()
    {
        Oscillator.Instance.secondEvent += OnSecondTick;
    }

    protected virtual void OnDisable()
    {
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecondTick;
    }
}
