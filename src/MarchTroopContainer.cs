/*
 * Shows one march's troops of a given class, or of all classes, as icons, and can also show the
 * march owner's name, level and troop total. SetData is the entry point. It stores the march id
 * and flags, fills the header and icon group, updates the recall/send-home button, moves that
 * button below the troop table and sets the leader flag. OnMarchRecall is the button action: the
 * owner recalls the march, otherwise the troops are sent home, with a confirmation step for wonder
 * reinforcements during super defense. useTileData ties button visibility and the wonder path to
 * the tile selected on the PVP map.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DB;
using UI;

public class MarchTroopContainer : MonoBehaviour {

	const string TEXTURE_PATH_PRE = "Texture/Unit/portrait_unit_";
    [SerializeField]
    public UISprite typeIcon;
    [SerializeField]
    public UILabel title;

    [SerializeField]
    public UILabel marchOwnerName;
    [SerializeField]
    public UILabel marchOwnerLevel;
    [SerializeField]
    public UILabel marchOwnerTroopsCount;

    [SerializeField]
    public UILabel repatriateText;
    [SerializeField]
    public UIButton repatriateButton;

    [SerializeField]
    public UITable marchTroopTable;

    [SerializeField]
    public GameObject marchOwnerRoot;
    [SerializeField]
    public GameObject leaderFlag;
    [SerializeField]
    public GameObject dragonLeaderFlag;

    /// <summary>
    /// Raised at the end of OnMarchRecall with the march type. This also happens when the wonder
    /// path only opened a confirmation popup or did nothing.
    /// </summary>
    public Action<DB.MarchData.MarchType> onMarchRecalled;

    private TroopType troopType = TroopType.invalid;
    private long marchId = 0;
    private bool showMarchOwnerInfo = false;
    /// <summary>
    /// Set on the first UpdateRepatriateButtonPosition call, so the button's starting Y is recorded
    /// only once.
    /// </summary>
    private bool repatriateButtonBaseSaved = false;
    private float repatriateButtonBaseY = 0f;

	public void SetData(TroopType type, long marchId, bool showMarchOwnerInfo = false, bool showAllTroopType = false){
        this.marchId = marchId;
        troopType = type;
        this.showMarchOwnerInfo = showMarchOwnerInfo;

        if (typeIcon != null)
        {
            typeIcon.spriteName = GetTroopTypeIconName();
        }
        if (title != null)
        {
            title.text = GetTroopTypeName();
        }

        // The icon and title are set even when the march is missing; every step below needs the
        // march data.
        MarchData marchData = DBManager.inst.DB_March.Get(marchId);
        if (null == marchData)
            return;

        if (showMarchOwnerInfo)
        {
            if (marchOwnerName != null)
            {
                UserData userData = DBManager.inst.DB_User.Get(marchData.ownerUid);
                marchOwnerName.text = userData != null ? userData.userName : string.Empty;
            }
            if (marchOwnerLevel != null)
            {
                HeroData hero_ = DBManager.inst.DB_hero.Get(marchData.ownerUid);
                marchOwnerLevel.text = hero_ != null ? Utils.XLAT("id_lv") + hero_.level.ToString() : string.Empty;
            }
            if (marchOwnerTroopsCount != null)
            {
                marchOwnerTroopsCount.text = Utils.XLAT("alliance_fort_troops") + Utils.FormatThousands( marchData.troopsInfo.totalCount.ToString());
            }

            // The owner block shows only when both the name and the troop-count labels are
            // assigned.
            NGUITools.SetActive(marchOwnerRoot, marchOwnerName != null && marchOwnerTroopsCount != null);
        }
        else if (!showMarchOwnerInfo)
        {
            NGUITools.SetActive(marchOwnerRoot, false);
        }

        List<IconData> iconDatas = new List<IconData>();
        // Counts are keyed by the statistics record, and Dictionary.Add throws if two troop ids
        // return the same record.
        Dictionary<Unit_StatisticsInfo, int> troopCounts = new Dictionary<Unit_StatisticsInfo, int>();
        List<Unit_StatisticsInfo> troopInfos = new List<Unit_StatisticsInfo>();
        foreach (string id in marchData.troopsInfo.troops.Keys)
        {
            Unit_StatisticsInfo info = ConfigManager.inst.DB_Unit_Statistics.GetData(id);
            if (info.GetUnitType() == type || showAllTroopType)
            {
                troopCounts.Add(info, marchData.troopsInfo.troops[id].Count);
                troopInfos.Add(info);
            }
        }

        // CompareHandler sorts by tier ascending and, within a tier, by priority descending, and
        // the reverse flips both orders. For example, tier 1, tier 3 priority 5 and tier 3
        // priority 2 end as tier 3 p2, tier 3 p5, tier 1.
        troopInfos.Sort(CompareHandler);
        troopInfos.Reverse();

        for (int i = 0; i < troopInfos.Count; i++)
        {
            Unit_StatisticsInfo info = troopInfos[i];
            IconData iconData = new IconData();
            // Each icon gets the portrait path built from the prefix and unit image, the localized
            // unit name, the count, and the tier as a roman numeral.
            iconData.image = string.Format("{0}{1}", TEXTURE_PATH_PRE, info.Image);
            iconData.contents = new string[3];
            iconData.contents[0] = I2.Loc.ScriptLocalization.Get(string.Format("{0}{1}", info.ID, "_name"));
            iconData.contents[1] = troopCounts[info].ToString();
            iconData.contents[2] = Utils.GetRomaNumeralsBelowTen(info.Troop_Tier);
            iconDatas.Add(iconData);
        }

        group.CreateIcon(iconDatas);

        // These three read marchId and showMarchOwnerInfo, so they must run after those fields are
        // set above.
        UpdateRepatriateButtonStatus();
        UpdateRepatriateButtonPosition();
        CheckLeader();
    }

    public IconGroup group;

    private int CompareHandler(Unit_StatisticsInfo left, Unit_StatisticsInfo right)
    {
        if (left.Troop_Tier == right.Troop_Tier)
        {
            return right.Priority.CompareTo(left.Priority);
        }
        // Within a tier the priority comparison is reversed, so the higher priority sorts first;
        // across tiers the lower tier sorts first.
        return left.Troop_Tier > right.Troop_Tier ? 1 : -1;
    }

    /// <summary>
    /// Classes not listed give an empty sprite name.
    /// </summary>
    private string GetTroopTypeIconName()
    {
        string ret = string.Empty;

        switch (troopType) {
        case TroopType.class_infantry:
            ret = "icon_parade_ground_infantry_01";
            break;
        case TroopType.class_ranged:
            ret = "icon_parade_ground_ranged_01";
            break;
        case TroopType.class_cavalry:
            ret = "icon_parade_ground_cavalry_01";
            break;
        case TroopType.class_artyfar:
            ret = "icon_parade_ground_seige_01";
            break;
        default:
			break;
		}

		return ret;
	}

    private string GetTroopTypeName()
    {
        string ret = string.Empty;

        switch (troopType)
        {
            case TroopType.class_infantry:
                ret = "march_info_infantry_title";
                break;
            case TroopType.class_ranged:
                ret = "march_info_ranged_title";
                break;
            case TroopType.class_cavalry:
                ret = "march_info_cavalry_title";
                break;
            case TroopType.class_artyfar:
                ret = "march_info_siege_title";
                break;
            default:
                break;
        }

        return I2.Loc.ScriptLocalization.Get(ret);
    }

    /// <summary>
    /// First hides the flag for the current mode, so a flag left from an earlier SetData is
    /// cleared. It shows the flag again only if IsLeader holds.
    /// </summary>
    public void CheckLeader()
    {
        HideLeaderFlag();

        if (IsLeader(marchId))
        {
            ShowLeaderFlag();
        }
    }

    /// <summary>
    /// A march leads when the tile at its end location still has super defense time left on the
    /// server clock and the march owner owns that tile. For example, SuperDefend 1000 with a server
    /// time of 990 still counts.
    /// </summary>
    private bool IsLeader(long marchId)
    {
        bool ret = false;

        MarchData data = DBManager.inst.DB_March.Get(marchId);
        if (data != null)
        {
            TileData tile = PVPMapData.MapData.GetReferenceAt(data.endLocation);
            if (tile != null)
            {
                if (tile.SuperDefend - NetServerTime.inst.ServerTimestamp > 0)
                {
                    ret = data.ownerUid == tile.OwnerID;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Works only when both flags are assigned: owner-info rows use leaderFlag and the others use
    /// dragonLeaderFlag.
    /// </summary>
    private void ShowLeaderFlag()
    {
        if (leaderFlag != null && dragonLeaderFlag != null)
        {
            if (showMarchOwnerInfo)
            {
                leaderFlag.gameObject.SetActive(true);
            }
            else
            {
                dragonLeaderFlag.gameObject.SetActive(true);
            }
        }
    }

    private void HideLeaderFlag()
    {
        if (leaderFlag != null && dragonLeaderFlag != null)
        {
            if (showMarchOwnerInfo)
            {
                leaderFlag.gameObject.SetActive(false);
            }
            else
            {
                dragonLeaderFlag.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Called by the popup before it destroys this row.
    /// </summary>
    public void Clear()
    {
        group.Dispose();
    }

    private void UpdateRepatriateButtonStatus()
    {
        if (repatriateButton != null)
        {
            long allianceRank = 0;
            long marchAllianceRank = 0;

            AllianceData ad = PlayerData.inst.allianceData;
            MarchData md = DBManager.inst.DB_March.Get(marchId);
            if (null == md)
                return;

            long tileAllianceId = 0;
            // Only wonder, wonder tower and city tiles supply an alliance id; with other tile
            // types it stays 0.
            if (useTileData)
            {
                TileData tileData = PVPSystem.Instance.Map.SelectedTile;
                switch (tileData.TileType)
                {
                    case TileType.Wonder:
                        tileAllianceId = tileData.WonderData.OWNER_ALLIANCE_ID;
                        break;
                    case TileType.WonderTower:
                        tileAllianceId = tileData.WonderTowerData.OWNER_ALLIANCE_ID;
                        break;
                    case TileType.City:
                        tileAllianceId = tileData.AllianceID;
                        break;
                }
            }

            // Leaves early when the player has no alliance, when the march or the selected tile
            // belongs to another alliance, or when the march is someone else's reinforcement. The
            // button's parent is hidden unless the player owns the march and tile data is in use;
            // in that case its visibility is left as it was.
            if (ad == null || md.ownerAllianceId != ad.allianceId || tileAllianceId != ad.allianceId
				|| (md.type == DB.MarchData.MarchType.reinforce && md.ownerUid != PlayerData.inst.uid) ){
                if (md.ownerUid != PlayerData.inst.uid || !useTileData)
                {
                    NGUITools.SetActive(repatriateButton.transform.parent.gameObject, false);
                }
                return;
            }

            AllianceMemberData member = ad.members.Get(PlayerData.inst.uid);
            if (member != null)
            {
                allianceRank = member.title;
            }
            AllianceMemberData marchMember = ad.members.Get(md.ownerUid);
            if (marchMember != null)
            {
                marchAllianceRank = marchMember.title;
            }

            // Rank 5 or higher enables the button for any march, rank 4 only for marches of
            // members ranked below 4, and lower ranks only for their own march.
            if (5 <= allianceRank)
            {
                repatriateButton.isEnabled = true;
            }
            else if (allianceRank == 4)
            {
                repatriateButton.isEnabled = marchAllianceRank < allianceRank ? true : false;
            }
            else
            {
                repatriateButton.isEnabled = md.ownerUid == PlayerData.inst.uid ? true : false;
            }
            // The player's own march is always enabled, with the recall label and fixed colours,
            // overriding the rank result above.
            if (md.ownerUid == PlayerData.inst.uid)
            {
                repatriateText.text = Utils.XLAT("march_callback");
                                 
                repatriateButton.isEnabled = true;      
                repatriateButton.defaultColor = new Color(0.2196078f, 0.7372549f, 0.9921569f,1f);
                repatriateButton.hover        = new Color(0.1450981f, 0.5058824f, 0.6823530f,1f);                        
				repatriateButton.pressed      = new Color(0.1450981f, 0.5058824f, 0.6823530f,1f);                        
				repatriateButton.disabledColor= new Color(0.2196078f, 0.7372549f, 0.9921569f,1f);                        
				repatriateButton.UpdateColor(true);           
            }
            else
            {
                repatriateText.text = Utils.XLAT("alliance_fort_send_troops_back_button");
            }

            // Visibility follows the enabled state, but without tile data the button is always
            // hidden.
            NGUITools.SetActive(repatriateButton.transform.parent.gameObject, repatriateButton.isEnabled);
            if (!useTileData)
            {
                NGUITools.SetActive(repatriateButton.transform.parent.gameObject, false);
            }
        }
    }   

    /// <summary>
    /// The table is repositioned first so its bounds reflect the current rows. The button then sits
    /// one table height below the saved base Y; for example, base -40 with height 200 gives -240.
    /// </summary>
    private void UpdateRepatriateButtonPosition()
    {
        if (repatriateButton != null)
        {            
            marchTroopTable.repositionNow = true;
            marchTroopTable.Reposition();

            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(marchTroopTable.transform,false);
            // The offset is relative to the button's first recorded position, so repeated calls
            // place it at the same spot for the same table height.
            if (!repatriateButtonBaseSaved)
            {
                repatriateButtonBaseY = repatriateButton.transform.localPosition.y;
                repatriateButtonBaseSaved = true;
            }
            repatriateButton.transform.localPosition = new Vector3(repatriateButton.transform.localPosition.x,
                                                               repatriateButtonBaseY - bounds.size.y,
                                                               repatriateButton.transform.localPosition.z);
        }
    }

	/// <summary>
	/// When false, the repatriate button is hidden and wonder reinforcements of other players are
	/// not sent home.
	/// </summary>
	public bool useTileData = true;

	public void OnMarchRecall()
    {
        MarchData marchData = DBManager.inst.DB_March.Get(marchId);
        if (null == marchData)
            return;

        // Own marches are recalled, other players' wonder reinforcements are sent home through the
        // wonder, and any other foreign march is sent home by march id.
        if (marchData.ownerUid == PlayerData.inst.uid)
        {
            GameEngine.Instance.marchSystem.Recall(marchId);
		} else if ( marchData.type == MarchData.MarchType.wonder_reinforce )
		{
			if ( useTileData )
			{
				TileData tileData = PVPSystem.Instance.Map.SelectedTile;
				long wonderId = 0;
				// Only a wonder tower tile sets the id; on other tiles wonderId stays 0.
				if (tileData.TileType == TileType.WonderTower)
					wonderId = tileData.WonderTowerData.TOWER_ID;
				// While super defense time is left and this march is the leader, a confirmation
				// naming the owner comes first. The lambda captures wonderId and marchData for the
				// later send.
				if (SuperDefendPayload.Instance.LeftTime > 0 && SuperDefendPayload.Instance.IsLeader(marchId, false))
				{
					MessageBoxWith2Buttons.Parameter m = new MessageBoxWith2Buttons.Parameter();
					m.title = Utils.XLAT("alliance_fort_send_troops_back_button");
					Dictionary<string, string> param = new Dictionary<string, string>();
					param.Add("0", marchData.ownerUserName);
					string c = I2.Loc.ScriptLocalization.GetWithPara("march_mega_defense_go_back_warning_description", param);
					m.content = c;
					m.yes = Utils.XLAT("id_uppercase_confirm");
					m.no = Utils.XLAT("id_uppercase_cancel");
					m.yesCallback = ()=>{
						GameEngine.Instance.marchSystem.SendWonderTroopsHome(wonderId, marchData.ownerUid);
					};
					UIManager.inst.OpenPopup("MessageBoxWith2Buttons", m);
				}
				else
				{
					GameEngine.Instance.marchSystem.SendWonderTroopsHome(wonderId, marchData.ownerUid);
				}
			}
		}
        else
        {
            GameEngine.Instance.marchSystem.SendTroopHome(marchId);
        }
        if (onMarchRecalled != null)
        {
            onMarchRecalled(marchData.type);
        }
    }
}
