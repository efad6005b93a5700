/*
 * Shows the result of a tournament battle. OnShow copies both combatants, the slot name and the
 * victory flag from Parameter, then UpdateUI fills in the titles, the background art, effect and
 * sound, and each side's troop stats and portrait. A victory selects the win textures, spawns the
 * win effect under vfxRoot and plays the win sound. A defeat uses the lose textures and sound and
 * spawns no effect. The battle-report button closes this popup and opens the mail dialog on the
 * battle-report category.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;
using DB;
using I2.Loc;

public class AnniversaryBattleResultPopup : Popup
{
    /// <summary>
    /// Folder prefixes; each asset name below is appended to one of these to form the full load
    /// path.
    /// </summary>
    private const string VFX_PATH = "Prefab/Anniversary/";
    private const string IMAGE_PATH = "Texture/DragonKnight/DungeonTexture/";
    private const string BG_PATH = "Texture/GUI_Textures/";

    private const string PVP_RESULT_WIN_IMAGE = "dragon_knight_pvp_result_win";
    private const string PVP_RESULT_LOSE_IMAGE = "dragon_knight_pvp_result_lose";
    /// <summary>
    /// 胜利特效
    /// </summary>
    private const string PVP_RESULT_WIN_VFX = "fx_AnniversaryKingWarPopup_win";
    private const string ANN_WIN = "annv_winner";
    private const string ANN_LOSE = "annv_lost";

    public UILabel title;
    public UILabel announcement;
    public UILabel casualty_description;

    public UILabel self_num;
    public UILabel self_power;
    public UILabel self_name;
    public UILabel self_killCount;

    public UILabel self_troopNum;
    public UILabel self_troopPower;
    public UITexture self_image;
    public UILabel self_killDes;

    public UILabel other_num;
    public UILabel other_power;
    public UILabel other_name;
    public UILabel other_killCount;

    public UILabel other_troopNum;
    public UILabel other_troopPower;
    public UITexture other_image;
    public UITexture winner;
    public UILabel battle_detail;

    public UILabel other_killDes;
    public UILabel subTitle;
    public GameObject vfxRoot;

    /// <summary>
    /// The fields below are set in OnShow and read by every Update method, so they must be assigned
    /// before UpdateUI runs.
    /// </summary>
    private AnniversaryBattleRole selfbattleRoleInfo;
    private AnniversaryBattleRole otherbattleRoleInfo;
    public UITexture resultPVP;
    private bool isVictory;
    private string slotName;
    /// <summary>
    /// Assigned only on the victory path, and read only there through SetVFX.
    /// </summary>
    private string vfxName = string.Empty;
    /// <summary>
    /// Holds the instantiated effect, not the loaded prefab, so UpdateBackgroud can destroy it
    /// before building a new one.
    /// </summary>
    private GameObject vfxObj;
    public class Parameter : Popup.PopupParameter
    {
        public AnniversaryBattleRole selfBattleRole;
        public AnniversaryBattleRole otherBattleRole;
        public string slotName;
        public bool isVictory;
    }

    private void UpdateUI()
    {
        // UpdateTitles and UpdateOtherInfo both read otherbattleRoleInfo.Name, so both role infos
        // must be non-null here.
        UpdateTitles();
        UpdateBackgroud();
        UpdateSelfInfo();
        UpdateOtherInfo();
    }

    private void UpdateBackgroud()
    {
        // Destroy any effect left from a previous show so repeated shows do not stack effects
        // under vfxRoot.
        if (vfxObj != null)
        {
            GameObject.Destroy(vfxObj);
            vfxObj = null;
        }
        if (isVictory)
        {
            vfxName = PVP_RESULT_WIN_VFX;
            subTitle.text = Utils.XLAT("dragon_knight_pvp_success");
            BuilderFactory.Instance.HandyBuild(winner, BG_PATH + ANN_WIN, null, true, true, string.Empty);
            BuilderFactory.Instance.HandyBuild(resultPVP, IMAGE_PATH + PVP_RESULT_WIN_IMAGE, null, true, false, string.Empty);
            SetVFX(vfxName);
            AudioManager.Instance.PlaySound("sfx_dragon_knight_pvp_win", false);
        }
        else
        {
            subTitle.text = Utils.XLAT("dragon_knight_pvp_fail");
            BuilderFactory.Instance.HandyBuild(winner, BG_PATH + ANN_LOSE, null, true, true, string.Empty);
            BuilderFactory.Instance.HandyBuild(resultPVP, IMAGE_PATH + PVP_RESULT_LOSE_IMAGE, null, true, false, string.Empty);
            AudioManager.Instance.PlaySound("sfx_dragon_knight_pvp_lose", false);
        }
    }

    private void SetVFX(string vfxUsedName)
    {
        if (!string.IsNullOrEmpty(vfxUsedName))
        {
            // If the load returns null, vfxObj stays null and no effect is shown; otherwise the
            // prefab reference is replaced by its clone on the next lines.
            vfxObj = AssetManager.Instance.HandyLoad(VFX_PATH + vfxUsedName, typeof(GameObject)) as GameObject;
            if (vfxObj != null)
            {
                vfxObj = GameObject.Instantiate(vfxObj);
                // Assigning transform.parent keeps the world position, so local position and scale
                // are reset to make the effect sit at vfxRoot's origin at unit scale.
                vfxObj.transform.parent = vfxRoot.transform;
                vfxObj.transform.localPosition = Vector3.zero;
                vfxObj.transform.localScale = Vector3.one;
            }
        }
    }

    private void UpdateTitles()
    {
        title.text = Utils.XLAT("event_1_year_tournament_results_name");

        if (isVictory)
        {
            // The victory text takes the localized opponent name as parameter "1" and the slot
            // name as parameter "2".
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.Add("1", ScriptLocalization.Get(otherbattleRoleInfo.Name, true));
            parms.Add("2", slotName);
            string des = "event_1_year_tournament_victory_announcement";
            announcement.text = ScriptLocalization.GetWithPara(des, parms, true);
        }
        else
        {
            announcement.text = Utils.XLAT("event_1_year_tournament_defeat_announcement");
        }

        casualty_description.text = Utils.XLAT("event_1_year_tournament_casualty_description");
        battle_detail.text = Utils.XLAT("battle_report_button_uppercase_loaddamagedetails");
    }

    private void UpdateSelfInfo()
    {
        self_name.text = ScriptLocalization.Get(selfbattleRoleInfo.Name, true);
        self_num.text = selfbattleRoleInfo.troopCount.ToString();
        self_power.text = selfbattleRoleInfo.troopPower.ToString();
        self_killCount.text = selfbattleRoleInfo.killTroopCount.ToString();

        self_troopNum.text = Utils.XLAT("id_total_troops");
        self_troopPower.text = Utils.XLAT("id_troop_power");
        self_killDes.text = Utils.XLAT("battle_report_troopoverview_kills");
        string portraitPath = UserData.GetPortraitIconPath(selfbattleRoleInfo.portrait);
        CustomIconLoader.Instance.requestCustomIcon(self_image, portraitPath, selfbattleRoleInfo.icon,false);
        LordTitlePayload.Instance.ApplyUserAvator(self_image, selfbattleRoleInfo.lordTitleId, 1);
    }

    private void UpdateOtherInfo()
    {
        other_name.text = ScriptLocalization.Get(otherbattleRoleInfo.Name, true);
        other_num.text = otherbattleRoleInfo.troopCount.ToString();
        other_power.text = otherbattleRoleInfo.troopPower.ToString();
        other_killCount.text = otherbattleRoleInfo.killTroopCount.ToString();

        other_troopNum.text = Utils.XLAT("id_total_troops");
        other_troopPower.text = Utils.XLAT("id_troop_power");
        other_killDes.text = Utils.XLAT("battle_report_troopoverview_kills");
        string portraitPath = UserData.GetPortraitIconPath(otherbattleRoleInfo.portrait);
        CustomIconLoader.Instance.requestCustomIcon(other_image, portraitPath, otherbattleRoleInfo.icon,false);
        LordTitlePayload.Instance.ApplyUserAvator(other_image, otherbattleRoleInfo.lordTitleId, 1);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter parameter = orgParam as Parameter;
        // If the parameter is not this popup's Parameter, the fields keep their values from the
        // previous show and the UI is redrawn from those.
        if (parameter != null)
        {
            selfbattleRoleInfo = parameter.selfBattleRole;
            otherbattleRoleInfo = parameter.otherBattleRole;
            slotName = parameter.slotName;
            isVictory = parameter.isVictory;
        }
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.CloseTopPopup(null);
    }

    public void OnBattleReportBtnClicked()
    {
        // Closes this popup by its own ID, rather than whatever popup is on top, before opening
        // the mail dialog.
        UIManager.inst.ClosePopup(ID, null);
        MailMainDlg.Parameter parameter = new MailMainDlg.Parameter();
        parameter.category = MailCategory.BattleReport;
        UIManager.inst.OpenDlg("Mail/MailMainDlg",
            parameter, true, true, true);
    }
}
