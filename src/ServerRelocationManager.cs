/*
 * Gathers client-side logic for moving a player between kingdoms behind a lazily created
 * singleton. It sends the migrate requests: go back, quick-use item, and fetch quick item ids. It
 * caches the item id lists the server returns, reads relocation timestamps from player data, and
 * checks preconditions. Init subscribes to game-mode readiness, which clears IsRelocating on
 * entering city mode; Dispose removes that subscription. The Check methods are plain predicates.
 * CheckRepentConditions and CheckRelocationConditions run them in a fixed order and alert on the
 * first failure only.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DB;
using ArabicSupport;
using IxnelixErrorLog;
using static Logger;
using Tallavo;
using UI;

public class ServerRelocationManager
{
	/// <summary>
	/// The same name is used to count the player's scrolls in the bag and to look up the item's
	/// config.
	/// </summary>
	public const string RELOCATE_ITEM_NAME = "item_kingdom_relocate";
	/// <summary>
	/// Both events fire only after a successful request, and after the caller's complete callback.
	/// </summary>
	public Action OnRequestGoBack;
	public Action OnRequestQuickUseItem;

	private static ServerRelocationManager instance;
	private bool isRelocation;

	/// <summary>
	/// Both lists are empty until RequestQuickItemIDs succeeds. Each success clears and refills
	/// them in place.
	/// </summary>
	private List<long> quickUseItemList = new List<long>();
    private List<long> unusedItemList = new List<long>();

	public ServerRelocationManager()
	{

	}

	public static ServerRelocationManager Instance
	{
		get
		{
			if (instance == null)
				instance = new ServerRelocationManager();
			return instance;
		}
	}

	public void Init()
	{
		GameEngine.Instance.OnGameModeReady += OnGameModeReady;
	}

	public void Dispose()
	{
		GameEngine.Instance.OnGameModeReady -= OnGameModeReady;
	}

	private void OnGameModeReady()
	{
		if (GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode)
		{
			// Entering city mode ends any relocation in progress, from the client's point of view.
			IsRelocating = false;
		}
	}

	public void RequestGoBack(Action complete)
	{
		// No parameters are sent. When ret is false, neither the complete callback nor
		// OnRequestGoBack runs.
		RequestManager.inst.SendRequest(
			"kingdomMigrate:goBack", null,
			(bool ret, object obj) => 
		   {
			   if (ret)
			   {
				   if (complete != null)
					   complete();
				   if (OnRequestGoBack != null)
					   OnRequestGoBack();
			   }
		   }, true);
	}

	public void RequestQuickUseItem(Action complete)
	{
		RequestManager.inst.SendRequest(
			"kingdomMigrate:quickUseItem", null,
			(bool ret, object obj) =>
			{
				if (ret)
				{
					if (complete != null)
						complete();
					if (OnRequestQuickUseItem != null)
						OnRequestQuickUseItem();
				}
			}, true);
	}

	public void RequestQuickItemIDs(Action complete)
	{
		RequestManager.inst.SendRequest(
			"kingdomMigrate:getQuickItemIds", null,
			(bool ret, object obj) =>
			{
				if (ret)
				{
                    // The lists are refreshed before complete runs, so the callback sees the new
                    // ids.
                    UpdateQuickUseItemList(obj);

					if (complete != null)
						complete();
				}
			}, true);
	}

	public bool IsRelocating
	{
		get{ return isRelocation; }
		set{ isRelocation = value; }
	}

	/// <summary>
	/// True only while a go-back time exists and the server time has not passed it. For example,
	/// with goBackTime 1000 it is true at 1000 and false at 1001; with goBackTime 0 it is false.
	/// </summary>
	public bool ShowRepent()
	{
		if(PlayerData.inst.userData.RelocationInfo != null)
		{
			long repentTime = Instance.GetRepentTime();
			return repentTime > 0 && NetServerTime.inst.ServerTimestamp <= repentTime;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Linear search that returns the first entry with a matching WorldID. It returns null when the
	/// activity data or its list is missing, or when nothing matches.
	/// </summary>
	public ServerRelocationData GetRelocationData(long worldID)
	{
		ServerRelocationActivityData data = ActivityManager.Intance.InRelocationData;
		if(data != null && data.DataList != null)
		{
			for(int i = 0; i < data.DataList.Count; ++ i)
			{
				var item = data.DataList[i];
				if(item.WorldID == worldID)
				{
					return item;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The lists are returned by reference, so callers see later refills of the same objects.
	/// </summary>
	public List<long> QuickUseItemList{ get{ return quickUseItemList; } }
    public List<long> UnusedItemList { get { return unusedItemList; } }
    
    private void UpdateQuickUseItemList(object obj)
	{
        // Clearing first means a response without "ids" leaves the list empty rather than stale.
        quickUseItemList.Clear();
		ArrayList array = null;
        DatabaseTools.UpdateData(obj as Hashtable, "ids", ref array);
		if (array != null)
		{
			foreach (var item in array)
			{
				long itemID = 0;
				// Each element is converted through its string form into a long before it is
				// added.
				DatabaseTools.UpdateData(item.ToString(), ref itemID);
                quickUseItemList.Add(itemID);
			}
		}

        unusedItemList.Clear();
        array = null;
        // Parsed the same way as "ids", but from the "unused_ids" key into the second list.
        DatabaseTools.UpdateData(obj as Hashtable, "unused_ids", ref array);
        if (array != null)
        {
            foreach (var item in array)
            {
                long itemID = 0;
                DatabaseTools.UpdateData(item.ToString(), ref itemID);
                unusedItemList.Add(itemID);
            }
        }
    }

	/// <summary>
	/// True as soon as any listed item has a positive bag count. An empty list gives false.
	/// </summary>
	public bool HasQuickUseItemsLeft()
	{
		for (int i = 0; i < quickUseItemList.Count; ++i)
		{
			long id = quickUseItemList[i];
			if (ItemBag.Instance.GetItemCount(id) > 0)
				return true;
		}

		return false;
	}

    public bool HasUnuseItemsLeft()
    {
        for (int i = 0; i < unusedItemList.Count; ++i)
        {
            long id = unusedItemList[i];
            if (ItemBag.Instance.GetItemCount(id) > 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns 0 without relocation info, and CheckPunishTime then passes.
    /// </summary>
    public long GetPunishTime()
	{
		if (PlayerData.inst.userData.RelocationInfo != null)
			return PlayerData.inst.userData.RelocationInfo.punishEndTime;
		return 0;
	}

	/// <summary>
	/// Returns the scroll config's RemainTime, or 0 when that item is not configured.
	/// </summary>
	public long GetNextTime()
	{
		ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(RELOCATE_ITEM_NAME);
		if(info != null)
		{
			return info.RemainTime;
		}

		return 0;
	}

	public long GetRepentTime()
	{
		if (PlayerData.inst.userData.RelocationInfo != null)
			return PlayerData.inst.userData.RelocationInfo.goBackTime;
		return 0;
	}

	public bool IsMyKingdom(long worldID)
	{
		return worldID == PlayerData.inst.userData.world_id;
	}

	/// <summary>
	/// True when the player's home world_id appears in the outgoing relocation list.
	/// </summary>
	public bool MyKindomIsInOutRelocation()
	{
		List<ServerRelocationData> allDatas = ActivityManager.Intance.OutRelocationData.DataList;
		foreach (var data in allDatas)
		{
			if (IsMyKingdom(data.WorldID))
			{
				return true;
			}
		}

		return false;
	}

	public void ShowWorldMap()
	{
		PVPMapData.Initialize();
		// The tile camera gets a plane through the origin with normal Vector3.back before the
		// world system is created.
		UIManager.inst.tileCamera.SetXYPlane(new UnityEngine.Plane(UnityEngine.Vector3.back, UnityEngine.Vector3.zero));

		WorldSystem sys = WorldSystem.Create();
		// The Relocation state is entered only when Create yields an object that tests true.
		if (sys)
		{
			sys.EnterWorldSystem(WorldSystem.State.Relocation);
		}
	}

	public void GoToOtherKingdom(long kingdomID)
	{
		// Outside PVP mode, the pending goto is reset to zero before switching modes and loading
		// the world map.
		if (GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
		{
			PVPMap.PendingGotoRequest = Coordinate.zero;
			GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
			CitadelSystem.inst.OnLoadWorldMap();
		}

		WorldSystem.Instance.ExitWorldSystem();
		PVPSystem.Instance.Show(true);
		UIManager.inst.publicHUD.SwitchToPart(GAME_LOCATION.KINGDOM);
		// The view moves to the fixed coordinate (640, 1274) inside the target kingdom.
		PVPSystem.Instance.Map.GotoLocation(new Coordinate(kingdomID, 640, 1274), false);
	}

	/// <summary>
	/// Any state outside the three handled ones returns an empty string, as GetKingdomStateIcon
	/// does.
	/// </summary>
	public string GetKingdomStateStr(ServerRelocationActivityData.ServerState state)
	{
		switch(state)
		{
		case ServerRelocationActivityData.ServerState.Peace:
			return Utils.XLAT("event_relocate_peaceful_name");
		case ServerRelocationActivityData.ServerState.Warring:
			return Utils.XLAT("event_relocate_warring_name");
		case ServerRelocationActivityData.ServerState.InWar:
			return Utils.XLAT("event_relocate_in_war_name");
		default:
			return string.Empty;
		}
	}

	public string GetKingdomStateIcon(ServerRelocationActivityData.ServerState state)
	{
		switch(state)
		{
		case ServerRelocationActivityData.ServerState.Peace:
			return "icon_server_state_1";
		case ServerRelocationActivityData.ServerState.Warring:
			return "icon_server_state_2";
		case ServerRelocationActivityData.ServerState.InWar:
			return "icon_server_state_3";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// The order fixes which message the player sees. Only the first failing check alerts, and the
	/// method then returns false.
	/// </summary>
	public bool CheckRepentConditions()
	{
		if (!CheckAlliance())
		{
			ShowAlert(Utils.XLAT("event_relocate_return_alliance_description"));
			return false;
		}

		if (!CheckKingdom())
		{
			ShowAlert(Utils.XLAT("event_relocate_return_kingdom_territory_description"));
			return false;
		}

		if (!CheckMarch())
		{
			ShowAlert(Utils.XLAT("event_relocate_return_troops_recall_description"));
			return false;
		}

		if (!CheckAuction())
		{
			ShowAlert(Utils.XLAT("event_relocate_return_auction_action_off_1_description"));
			return false;
		}

		return true;
	}

	/// <summary>
	/// Adds the scroll and punishment checks to the repent checks, and uses relocation-specific
	/// messages.
	/// </summary>
	public bool CheckRelocationConditions()
	{
		if (!CheckRelocationItem())
		{
			ShowAlert(Utils.XLAT("toast_event_relocate_no_high_scrolls"));
			return false;
		}

		if (!CheckAlliance())
		{
			ShowAlert(Utils.XLAT("event_relocate_no_alliance_description"));
			return false;
		}

		if (!CheckKingdom())
		{
			ShowAlert(Utils.XLAT("event_relocate_kingdom_territory_description"));
			return false;
		}

		if (!CheckMarch())
		{
			ShowAlert(Utils.XLAT("event_relocate_use_scroll_description"));
			return false;
		}

		if (!CheckPunishTime())
		{
			ShowAlert(Utils.XLAT("event_relocate_punish_alert_cd_description"));
			return false;
		}

		// Fortress level and account age share one message, which is filled with MinRegisterDay
		// and StrongholdLevel.
		if (!CheckFortress() || !CheckCTime())
		{
			ServerRelocationActivityData data = ActivityManager.Intance.OutRelocationData;
			ShowAlert(Utils.XLAT("event_relocate_stronghold_level_description",
				"0", data.MinRegisterDay, "1", data.StrongholdLevel));
			return false;
		}

		if (!CheckAuction())
		{
			ShowAlert(Utils.XLAT("event_relocate_stronghold_level_2_description"));
			return false;
		}

		return true;
	}

	private void ShowAlert(string content)
	{
		UIManager.inst.ShowConfirmationBox(
			Utils.XLAT("event_terrible_title"), content,
			Utils.XLAT("id_uppercase_okay"), null,
			ChooseConfirmationBox.ButtonState.OK_CENTER);
	}

	public bool CheckRelocationItem()
	{
		return ItemBag.Instance.GetItemCount(RELOCATE_ITEM_NAME) > 0;
	}

	public bool CheckCTime()
	{
		// Account age is counted in seconds. With MinRegisterDay 7, at least 7 * 24 * 3600 =
		// 604800 seconds must have passed since CTime.
		return NetServerTime.inst.ServerTimestamp - PlayerData.inst.userData.CTime >=
			ActivityManager.Intance.OutRelocationData.MinRegisterDay * 24 * 3600;
	}

	public bool CheckFortress()
	{
		long fortressLevel = PlayerData.inst.CityData.GetHighestBuildingLevelFor("stronghold");
		long controllerLvl = ActivityManager.Intance.OutRelocationData.StrongholdLevel;
		// The comparison is strict. With a required level of 15, a stronghold at 15 fails and one
		// at 16 passes.
		return fortressLevel > controllerLvl;
	}

	public bool CheckAlliance()
	{
		return (PlayerData.inst.userData.allianceId == 0);
	}

	public bool CheckKingdom()
	{
		// Passes when the city's kingdom coordinate equals the player's home world_id.
		return (PlayerData.inst.userData.world_id == PlayerData.inst.CityData.Location.K);
	}

	public bool CheckMarch()
	{
		var marches = DBManager.inst.DB_March.GetMarchListByUserId(PlayerData.inst.uid);
		// A null march list counts the same as an empty one.
		return marches == null || marches.Count == 0;
	}

	public bool CheckAuction()
	{
		return PlayerData.inst.userData.AuctionHoldGoldDic.Count == 0;
	}

	public bool CheckPunishTime()
	{
		// Passes when the punishment end time is at or before the current server time, including
		// when it is 0.
		return GetPunishTime() <= NetServerTime.inst.ServerTimestamp;
	}

	public void ShowKingConfirm(Action callback)
	{
		MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
		param.title = Utils.XLAT("id_uppercase_warning");

		// The player's world id, prefixed with "#", fills both placeholders.
		string text = Utils.XLAT("toast_event_relocate_king_warning",
			"0", "#" + PlayerData.inst.userData.world_id, "1", "#" + PlayerData.inst.userData.world_id);
		text += "\n";
		text += Utils.XLAT("toast_event_relocate_king_confirm_go");
		param.content = text;
		param.yes = Utils.XLAT("id_uppercase_okay");
		param.no = Utils.XLAT("id_uppercase_cancel");
		// The callback runs only on the yes button; choosing no just closes the popup.
		param.yesCallback = () =>
		{
			if (callback != null)
				callback();
		};

		UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
	}

	/// <summary>
	/// This uses a strict comparison while ShowRepent uses &lt;=. With goBackTime 1000 and server
	/// time 1000, ShowRepent is true and this is false.
	/// </summary>
	public bool CheckInRepent()
	{
		return PlayerData.inst.userData.RelocationInfo != null && 
			PlayerData.inst.userData.RelocationInfo.goBackTime - NetServerTime.inst.ServerTimestamp > 0;
	}

	public void ShowRepentAlert(Action confirm)
	{
		MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
		param.title = Utils.XLAT("account_warning_title");
		param.content = Utils.XLAT("event_repent_relocate_buff_disappear");
		param.yes = Utils.XLAT("id_okay");
		param.no = Utils.XLAT("id_no");
		param.yesCallback = () =>
		{
			if (confirm != null)
				confirm();
		};
		param.style = MessageBoxWith2Buttons.Style.BlueRed;
		
		UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
	}
}
