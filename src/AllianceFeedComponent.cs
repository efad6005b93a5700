/*
 * Builds and handles taps on one row of the alliance log. Init reads the row's
 * AllianceFeedComponentData and builds a localization key from the category chosen by logType plus
 * the entry's type. It turns the raw parameters into display strings, resolving item, building,
 * tech and boss ids through the config tables, and fills the text, time, icon and background.
 * OnClick later uses the same logType and type to choose a dialog to open or a map position to
 * jump to. Both paths read the feedData field that Init sets, so Init must run before any click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using DB;
using UI;

public class AllianceFeedComponent : ComponentRenderBase
{
    /// <summary>
    /// Label that receives the formatted time of the entry.
    /// </summary>
    public UILabel time;

    public UISprite icon;

    /// <summary>
    /// Label that receives the fully localized log sentence.
    /// </summary>
    public UILabel content;

    /// <summary>
    /// Sprite whose color is set per entry type from TypeBGMap.
    /// </summary>
    public UISprite backGroundParent;

    /// <summary>
    /// The row's data cast from the base component's data in Init; null if the data is of another
    /// type.
    /// </summary>
    AllianceFeedComponentData feedData;

    /// <summary>
    /// Log category of this row: it picks the key prefix from CategoryMap in Init and the
    /// dispatcher in OnClick.
    /// </summary>
    [HideInInspector]
    public int logType = 0;

    static Dictionary<string, int> cachedItemKeys = null;
    static Dictionary<string, int> cachedBuildingKeys = null;
    static Dictionary<string, int> cachedTechKeys = null;
    static Dictionary<string, int> cachedBossKeys = null;

    public override void Init()
    {
        base.Init();

        feedData = this.data as AllianceFeedComponentData;

        string log = string.Empty;

        // A missing category leaves log empty and reports an error, but the method still fills the
        // time, icon and background below.
        if (AllianceLogManager.Instance.CategoryMap.ContainsKey(logType))
        {
            log = AllianceLogManager.Instance.CategoryMap[logType] + feedData.type;
        }
        else
        {
            D.error(string.Format("CategoryMap in Alliance log doesn't include key : {0}", logType));
        }

        // Parameters are stored under their index as a string ("0", "1", ...), which matches the
        // {0}, {1} placeholders the Chinese notes below refer to.
        Dictionary<string, string> cachedDatas = new Dictionary<string, string>();
        if (feedData.data != null)
        {
            for (int i = 0; i < feedData.data.Count; i++)
            {
                string details = string.Empty;

                // A null parameter still gets an entry (empty text), so later indexes keep their
                // positions.
                if (feedData.data[i] != null)
                {
                    details = feedData.data[i].ToString();
                }
                else
                {
                    D.error(string.Format("Parameter {0} / {1} of {2} is null!", i, feedData.data.Count, log));
                }


                // internalId stays 0 for a null parameter; otherwise it is filled from the
                // parameter text and used only by the lookups below.
                int internalId = 0;
                if (feedData.data[i] != null)
                {
                    DatabaseTools.UpdateData(feedData.data[i].ToString(), ref internalId);
                }
                // For some types one or two positions hold a config id that is replaced by that
                // record's name key. Example: "building_attack" with data [a, b, "7"] has index 2
                // filled to 7, looked up in DB_AllianceBuildings, and its BuildName replaces "7".
                // A failed lookup leaves details empty.
                switch (feedData.type)
                {
                    case "shop_item_online":
                        if (i == 1)     //{1}为物品名
                        {
                            GetItemKey(internalId, out details);
                        }
                        break;
                    case "building_destroyed":
                    case "building_completed":
                        if (i == 0)     //{0}为联盟建筑名
                        {
                            GetAllianceBuildingKey(internalId, out details);
                        }
                        break;
                    case "destroy_building":
                    case "building_move":
                    case "building_settle":
                        if (i == 1)     //{1}为联盟建筑名
                        {
                            GetAllianceBuildingKey(internalId, out details);
                        }
                        break;
                    case "building_attack":
                    case "building_destroy":
                        if (i == 2)     //{2}为联盟建筑名
                        {
                            GetAllianceBuildingKey(internalId, out details);
                        }
                        break;
                    case "research_level_up":
                        if (i == 0)     //{0}为联盟科技名
                        {
                            GetAllianceTechKey(internalId, out details);
                        }
                        break;
                    case "research_choose":
                    case "research_speed_up":
                    case "research_mark":
                        if (i == 1)     //{1}为联盟科技名
                        {
                            GetAllianceTechKey(internalId, out details);
                        }
                        break;
                    // Boss entries resolve two positions: a level text from PortalMonsterLevelMap
                    // and a boss name from the boss table.
                    case "BOSS_failed":
                    case "BOSS_killed":
                        if (i == 0)     //{0}为联盟王关卡名
                        {
                            GetPortalMonsterLevel(internalId, out details);
                        }
                        if (i == 1)     //{1}为联盟王名
                        {
                            GetAllianceBossKey(internalId, out details);
                        }
                        break;
                    case "BOSS_start":
                        if (i == 1)     //{1}为联盟王关卡名
                        {
                            GetPortalMonsterLevel(internalId, out details);
                        }
                        if (i == 2)     //{2}为联盟王名
                        {
                            GetAllianceBossKey(internalId, out details);
                        }
                        break;
                }
                // Every value, resolved or raw, is passed through Utils.XLAT before being stored;
                // keys never repeat because each index is added once.
                cachedDatas.Add(i.ToString(), Utils.XLAT(details));
            }
        }

        // The template is then passed through UpdateAllianceTagFormat, which can strip a "(--)"
        // marker for some attack entries.
        string str = ScriptLocalization.GetWithPara(log, cachedDatas);
        content.text = UpdateAllianceTagFormat(str);

		// The time string is filled into a long and formatted the same way as mail times.
		long t = 0;
		DatabaseTools.UpdateData(feedData.time, ref t);
        time.text = Utils.FormatTimeForMail(t);

        // Icon sprite and background color are both looked up by entry type; a missing type only
        // reports an error and leaves the widget as it was.
        if (AllianceLogManager.Instance.TypeSpriteMap.ContainsKey(feedData.type))
        {
            icon.spriteName = AllianceLogManager.Instance.TypeSpriteMap[feedData.type];
        }
        else
        {
            D.error(string.Format("TypeSpriteMap in Alliance log doesn't include key : {0}", feedData.type));
        }

        if (AllianceLogManager.Instance.TypeBGMap.ContainsKey(feedData.type))
        {
            backGroundParent.color = AllianceLogManager.Instance.TypeBGMap[feedData.type];
        }
        else
        {
            D.error(string.Format("TypeBGMap in Alliance log doesn't include key : {0}", feedData.type));
        }
    }

    /// <summary>
    /// Member log entries about joining, titles and leader change open the alliance dialog on its
    /// member page; other member types do nothing.
    /// </summary>
    void MemberLogEventDispatcher()
    {
        switch (feedData.type)
        {
            case "join_in":
            case "permited_in":
            case "invited_in":
            case "title_up":
            case "title_down":
            case "leader_change":
                GoToAllianceMember();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Tech entries open the tech dialog and store entries open the store. Then, whatever the type,
    /// an entry with a position also goes to that map spot, so one tap can do both.
    /// </summary>
    void EventLogEventDispatcher()
    {
        switch (feedData.type)
        {
            case "research_level_up":
            case "research_speed_up":
            case "research_choose":
            case "research_mark":
                GoToAllianceTech();
                break;
            case "shop_item_online":
                GoToAllianceStore();
                break;
            default:
                break;
        }

        if (feedData.pos != null)
        {
            // The position table holds the kingdom under "k" and map coordinates under "x" and
            // "y".
            int k = 0, x = 0, y = 0;
            DatabaseTools.UpdateData(feedData.pos["k"].ToString(), ref k);
            DatabaseTools.UpdateData(feedData.pos["x"].ToString(), ref x);
            DatabaseTools.UpdateData(feedData.pos["y"].ToString(), ref y);
            GoToTargetPlace(k, x, y);
        }
    }

    /// <summary>
    /// Battle entries only jump to their map position, if they have one.
    /// </summary>
    void BattleLogEventDispatcher()
    {
        if (feedData.pos != null)
        {
            int k = 0, x = 0, y = 0;
            DatabaseTools.UpdateData(feedData.pos["k"].ToString(), ref k);
            DatabaseTools.UpdateData(feedData.pos["x"].ToString(), ref x);
            DatabaseTools.UpdateData(feedData.pos["y"].ToString(), ref y);
            GoToTargetPlace(k, x, y);
        }
    }

    /// <summary>
    /// Tap handler: the category in logType decides which dispatcher reads the entry; unknown
    /// categories are ignored.
    /// </summary>
    public void OnClick()
    {
        switch (logType)
        {
            case AllianceLogManager.CATEGORY_MEMBER:
                MemberLogEventDispatcher();
                break;
            case AllianceLogManager.CATEGORY_EVENT:
                EventLogEventDispatcher();
                break;
            case AllianceLogManager.CATEGORY_BATTLE:
                BattleLogEventDispatcher();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Each lookup helper sets key to empty first, so a missing record leaves the parameter blank
    /// and only reports an error.
    /// </summary>
    void GetItemKey(int internalId, out string key)
    {
        key = string.Empty;
        var item = ConfigManager.inst.DB_Items.GetItem(internalId);
        if (item != null)
        {
            key = item.Loc_Name_Id;
        }
        else
        {
            D.error(string.Format("Can not get item static info with internal id: {0}",internalId));
        }
    }

    void GetAllianceBuildingKey(int internalId, out string key)
    {
        key = string.Empty;
        var allianceBuilding = ConfigManager.inst.DB_AllianceBuildings.Get(internalId);
        if (allianceBuilding != null)
        {
            key = allianceBuilding.BuildName;
        }
        else
        {
            D.error(string.Format("Can not get alliance building info with internal id: {0}", internalId));
        }
    }

    void GetAllianceTechKey(int internalId, out string key)
    {
        key = string.Empty;
        var allianceTech = ConfigManager.inst.DB_AllianceTech.GetItem(internalId);
        if (allianceTech != null)
        {
            key = allianceTech.LocNameId;
        }
        else
        {
            D.error(string.Format("Can not get alliance tech info with internal id: {0}", internalId));
        }
    }

    void GetAllianceBossKey(int internalId, out string key)
    {
        key = string.Empty;
        var allianceBossInfo = ConfigManager.inst.DB_AllianceBoss.Get(internalId);
        if (allianceBossInfo != null)
        {
            key = allianceBossInfo.name;
        }
        else
        {
            D.error(string.Format("Can not get alliance boss info with internal id: {0}", internalId));
        }
    }

    /// <summary>
    /// Unlike the other helpers, this looks the value up in the log manager's
    /// PortalMonsterLevelMap, not in a config table, and returns that text directly.
    /// </summary>
    void GetPortalMonsterLevel(int index, out string key)
    {
        key = string.Empty;
        if (AllianceLogManager.Instance.PortalMonsterLevelMap.ContainsKey(index))
        {
            key = AllianceLogManager.Instance.PortalMonsterLevelMap[index];
        }
        else
        {
            D.error(string.Format("PortalMonsterLevelMap doesn't have key: {0}",index));
        }
    }

    void GoToAllianceMember()
    {
        // Open popups and the current dialog are closed first. The alliance dialog then opens with
        // selectedIndex 1, the page the member entries lead to.
        UIManager.inst.CloseTopPopup(null);
        UIManager.inst.CloseDlg (null);
        AllianceDlg.Parameter param = new AllianceDlg.Parameter();
        param.selectedIndex = 1;
        UIManager.inst.OpenDlg("Alliance/AllianceDlg", param, true, true, true);
    }

    void GoToAllianceTech()
    {
        UIManager.inst.CloseTopPopup(null);
        UIManager.inst.OpenDlg("Alliance/AllianceTechDlg", null, true, true, true);
    }

    void GoToAllianceStore()
    {
        UIManager.inst.CloseTopPopup(null);
        UIManager.inst.OpenDlg("Alliance/AllianceStore", null, true, true, true);
    }

    /// <summary>
    /// If the kingdom can't be reached, a toast is shown for 3 seconds and nothing else changes.
    /// </summary>
    protected void GoToTargetPlace(int k,int x,int y)
    {
        if (!MapUtils.CanGotoTarget(k))
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_target_different_kingdom"), null, 3f);
            return;
        }
        // The target coordinate is stored before the world map is loaded. The load only starts
        // when the game is not already in PVP mode.
        PVPMap.PendingGotoRequest = new Coordinate(k, x, y);
        if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
        {
            CitadelSystem.inst.OnLoadWorldMap();
        }
        UIManager.inst.CloseAllPopup();
        UIManager.inst.CloseDlg(null);
    }

    /// <summary>
    /// Removes the literal "(--)" from the text when the attacker or alliance tag slot holds "--":
    /// index 3 for "member_attacked"/"member_city_attacked", index 1 for
    /// "member_attack"/"member_attack_city". All other types return the text unchanged.
    /// </summary>
    private string UpdateAllianceTagFormat(string content)
    {
        string rtn = content;

        if (feedData.data != null)
        {
            for (int i = 0; i < feedData.data.Count; i++)
            {
                string temp = string.Empty;

                if (feedData.data[i] != null)
                {
                    temp = feedData.data[i].ToString();
                }

                switch (feedData.type)
                {
                    case "member_attacked":
                    case "member_city_attacked":
                        if (i == 3 && temp == "--")
                        {
                           // The replacement is made on the original content each time, so at most
                           // one "(--)" removal takes effect.
                           rtn = content.Replace("(--)", string.Empty);
                        }                        
                        break;

                    case "member_attack":
                    case "member_attack_city":
                        if (i == 1 && temp == "--")
                        {
                           rtn = content.Replace("(--)", string.Empty);
                        }
                        break;
                }
            }
        }
        return rtn;
    }
}
