/*
 * Three concrete altar spell rows: attack and benefit keep the base behaviour, while defense opens
 * the interrupt spell's info and adds a donated power bar next to the charge timer.
 */
using I2.Loc;
using UI;
using UnityEngine;

public class AllianceWar_MainDlg_Skill_Attack_Slot : AllianceWar_MainDlg_Skill_Slot
{
}

public class AllianceWar_MainDlg_Skill_Defense_Slot : AllianceWar_MainDlg_Skill_Slot
{
    /// <summary>
    /// Shows the info of the config entry whose skill type is "interrupt", not this row's spell,
    /// but with this row's alliance id. Nothing opens when that entry is missing.
    /// </summary>
    public override void OnSkillButtonClick()
    {
        if (_data.dataExist)
        {
            TempleSkillInfo tss = ConfigManager.inst.DB_TempleSkill.GetBySkillType("interrupt");
            if (tss != null)
            {
                UIManager.inst.OpenPopup("Alliance/DragonAltarSkillInfoPopup", new SkillInfoPopup.Parameter()
                {
                    itemId = tss.internalId,
                    attackingAllianceId = _data.magic.AllianceId
                });
            }
        }
    }

    public override void OnSecond(int serverTime)
    {
        if (_data.dataExist)
        {
            // A MaxDonation of 0 hides the power button and bar. Otherwise, e.g. a Donation of 250
            // out of 1000 gives 0.25 and "250/1000(25%)".
            if (_data.skillInfo.MaxDonation != 0)
            {
                panel.BT_PowerUp.gameObject.SetActive(true);
                panel.powerProgress.gameObject.SetActive(true);
                panel.powerProgress.value = _data.magic.Donation / (float)_data.skillInfo.MaxDonation;
                panel.powerText.text = string.Format("{0} {1}/{2}({3}%)",
                    Utils.XLAT("alliance_altar_spell_power"), _data.magic.Donation.ToString(), _data.skillInfo.MaxDonation, panel.powerProgress.value * 100);
            }
            else
            {
                panel.BT_PowerUp.gameObject.SetActive(false);
                panel.powerProgress.gameObject.SetActive(false);
            }

            // Reads the server clock instead of serverTime, and expects every panel widget used
            // here to be assigned.
            int time = (int)_data.magic.TimerEnd - NetServerTime.inst.ServerTimestamp;
            if (time > 0)
            {
                panel.chargingTimeProgress.value = 1 - time / (float)_data.skillInfo.DonationTime;
                panel.chargingTimeText.text = string.Format("{0} {1}", Utils.XLAT("alliance_altar_charge_time_remaining"), Utils.FormatTime1(time));
            }
            else
            {
                panel.chargingTimeProgress.value = 1;
                panel.chargingTimeText.text = string.Empty;
            }
        }
    }
}

public class AllianceWar_MainDlg_Skill_Benefit_Slot : AllianceWar_MainDlg_Skill_Slot
{
}
