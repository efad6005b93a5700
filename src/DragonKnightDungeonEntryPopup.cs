/*
 * Shows the dragon knight dungeon entry screen with the player's spirit, explored floors, cooldown
 * timer, own rank and a pooled ranking list, plus buttons that open the shop, rewards, speed-up
 * and finish popups or enter the dungeon. OnShow copies the ranking data from its Parameter, fills
 * the list from a pool and subscribes to a per-second tick, two database updates and a server
 * time-out message. OnHide undoes this by unsubscribing and returning the list rows to the pool.
 * UpdateUI rebuilds most labels from the database, while OnSecondHandler refreshes only the timer
 * and the choice between the enter button and the finish hint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;
using I2.Loc;

public class DragonKnightDungeonEntryPopup : UI.Popup
{
	/// <summary>
	/// Data handed in by the opener. dungeonRankList holds one Hashtable per ranked player in
	/// display order. A myRank of zero or less is shown as "-". rankEndTime is passed on to the
	/// rewards popup as its finish time.
	/// </summary>
	public class Parameter : Popup.PopupParameter
	{
		public ArrayList dungeonRankList;
		public long myRank;
		public long rankEndTime;
	}

	public UILabel dungeonSpirit;
	public UILabel dungeonLevel;
	public UILabel dungeonEndTime;
	public UILabel dungeonEnterButtonText;
	public UILabel dungeonYourRank;
	public UIProgressBar spiritProgress;
	public UITexture dungeonPlayerTexture;
	public UITexture dungeonFinishTexture;
	public UILabel dungeonFinishName;
	public UILabel dungeonFinishHint;
	public UIButton dungeonEnterButton;
	public UIScrollView scrollView;
	public UIGrid grid;
	public GameObject itemPrefab;
	public GameObject itemRoot;
	public GameObject noRankTipsNode;

	/// <summary>
	/// Copies of the Parameter fields. They keep their earlier values when OnShow gets a parameter
	/// of another type.
	/// </summary>
	private ArrayList _dungeonRankList;
	private long _myRank;
	private long _rankEndTime;
	/// <summary>
	/// Live ranking renderers keyed by list index. ClearData walks this dictionary to return each
	/// object to _itemPool.
	/// </summary>
	private Dictionary<int, DungeonRankItemRenderer> _itemDict = new Dictionary<int, DungeonRankItemRenderer>();
	private GameObjectPool _itemPool = new GameObjectPool();

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		Parameter parameter = orgParam as Parameter;
		if (parameter != null)
		{
			_dungeonRankList = parameter.dungeonRankList;
			_myRank = parameter.myRank;
			_rankEndTime = parameter.rankEndTime;
		}

		// The pool has to be initialized before ShowDungeonRankingContent draws rows from it.
		_itemPool.Initialize(itemPrefab, itemRoot);

		AddEventHandler();

		// Called once by hand so the timer text and button visibility are right before the first
		// per-second tick arrives.
		OnSecondHandler(0);
		ShowDungeonRankingContent();
		UpdateUI();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);

		RemoveEventHandler();
		// Returns every ranking row to the pool, so a later OnShow starts from an empty grid.
		ClearData();
	}

	#region UI Events

	public void OnForbiddenStoreClick()
	{
		// Opens the ancient store filtered to the dungeon shop group and priced in the dungeon
		// coin item, then closes this popup.
		DungeonAncientStoreDialog.Parameter p = new DungeonAncientStoreDialog.Parameter();
		p.group = "dk_dungeon_shop";
		p.currency = "item_dk_dungeon_coin";
		UIManager.inst.OpenDlg("DragonKnight/DungeonAncientStoreDialog", p, true, true, true);
		UIManager.inst.ClosePopup(ID);
	}

	public void OnCloseBtnPressed()
	{
		UIManager.inst.ClosePopup(ID);
	}
	
	public void OnViewRewardsBtnPressed()
	{
		UIManager.inst.OpenPopup("DragonKnight/DragonKnightDungeonRewardsPopup", new DragonKnightDungeonRewardsPopup.Parameter() { rankFinishTime = _rankEndTime });
	}

	/// <summary>
	/// Takes one of three server paths. An existing run is resumed with getDungeonInfo. A knight
	/// whose MaxDungeonLevel is 0 enters level 1 directly. Otherwise the floor picker opens, and
	/// its callback overwrites the captured htRequest level before sending enterNewDungeon. Every
	/// path ends in OnEnterDungeon, and nothing happens when there is no knight data.
	/// </summary>
	public void OnDungeonEnterBtnPressed()
	{
		DragonKnightData dragonKnightData = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
		DragonKnightDungeonData dragonKnightDungeonData = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0);
		if (dragonKnightData == null)
		{
			return;
		}
		Hashtable htRequest = new Hashtable();
		htRequest["level"] = 1;
		if (dragonKnightData.IsInDungeon)
		{
			MessageHub.inst.GetPortByAction("DragonKnight:getDungeonInfo").SendRequest(null, OnEnterDungeon, true);
		}
		else if (dragonKnightData.MaxDungeonLevel == 0)
		{
			MessageHub.inst.GetPortByAction("DragonKnight:enterNewDungeon").SendRequest(htRequest, OnEnterDungeon, true);
		}
		else
		{
			UIManager.inst.OpenPopup("DragonKnight/DragonKnightDungeonPickFloorPopup", new DragonKnightDungeonPickFloorPopup.Parameter() { currentDungeonLevel = dragonKnightData.MaxDungeonLevel, onPickButtonPressed = delegate(int pickedDungeonLevel) {
					htRequest["level"] = pickedDungeonLevel;
					MessageHub.inst.GetPortByAction("DragonKnight:enterNewDungeon").SendRequest(htRequest, OnEnterDungeon, true);
				} 
			});
		}
	}
	
	public void OnSpeedupBtnPressed()
	{
		DragonKnightData dragonKnightData = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
		// Speed-up opens only while the dungeon end time is still ahead of server time. The popup
		// is limited to dungeon cooldown items, with artifact and common speed-ups turned off.
		if (dragonKnightData == null || dragonKnightData.CurrentDungeonEndTime <= NetServerTime.inst.ServerTimestamp)
		{
			return;
		}
		UIManager.inst.OpenPopup("SpeedUpPopup", new SpeedUpPopUp.Parameter()
		{
			jobId = -1,
			speedupType = ItemBag.ItemType.dungeon_cd_speedup,
			canUseSpeedupArtifact = false,
			canUseCommonSpeedup = false
		});
	}
	
	public void OnDungeonFinishBtnPressed()
	{
		UIManager.inst.OpenPopup("DragonKnight/DragonKnightDungeonFinishPopup", null);
	}

	#endregion

	#region Logic Methods

	/// <summary>
	/// On a successful reply, closes this popup, hands the freshly stored dungeon data to
	/// DragonKnightSystem and switches the engine into dragon knight mode. A failed reply leaves
	/// the popup open.
	/// </summary>
	private void OnEnterDungeon(bool ret, object data)
	{
		if (ret)
		{
			OnCloseBtnPressed();
			DragonKnightDungeonData dungeonData = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0);
			DragonKnightSystem.Instance.SetData(dungeonData);
			GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.DragonKnight;
		}
	}

	/// <summary>
	/// Returns true only while the knight is outside the dungeon and the dungeon end time still
	/// lies in the future. With no knight data it returns false. While it is true, callers show the
	/// finish hint instead of the enter button.
	/// </summary>
	private bool IsDungeonReset()
	{
		DragonKnightData dragonKnightData = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
		bool b = false;
		if (dragonKnightData != null)
		{
			b = !dragonKnightData.IsInDungeon;
			b &= dragonKnightData.CurrentDungeonEndTime > NetServerTime.inst.ServerTimestamp;
		}
		return b;
	}
	
	/// <summary>
	/// Takes an object from the pool under the grid and fills its renderer. ranking is the 1-based
	/// position shown in the row.
	/// </summary>
	private DungeonRankItemRenderer CreateItemRenderer(string name, string acronym, string portrait, string icon, long lordTitleId, long level, int ranking)
	{
		GameObject obj = _itemPool.AddChild(grid.gameObject);
		obj.SetActive(true);
		
		DungeonRankItemRenderer itemRenderer = obj.GetComponent<DungeonRankItemRenderer>();
		itemRenderer.SetData(name, acronym, portrait, icon, lordTitleId, level, ranking);
		return itemRenderer;
	}
	
	/// <summary>
	/// Each row is deactivated and released before the dictionary is emptied, and then the pool
	/// itself is cleared. ShowDungeonRankingContent calls this first, so a rebuild never duplicates
	/// rows.
	/// </summary>
	private void ClearData()
	{
		foreach (var item in _itemDict)
		{
			GameObject obj = item.Value.gameObject;
			obj.SetActive(false);
			_itemPool.Release(obj);
		}
		_itemDict.Clear();
		_itemPool.Clear();
	}
	
	/// <summary>
	/// Run after the rows change, so the grid layout and scroll position match the new row count.
	/// </summary>
	private void Reposition()
	{
		grid.repositionNow = true;
		grid.Reposition();
		scrollView.ResetPosition();
		scrollView.gameObject.SetActive(false);
		scrollView.gameObject.SetActive(true);
	}

	private void UpdateUI()
	{
		DragonKnightData dragonKnightData = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
		DragonKnightDungeonData dragonKnightDungeonData = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0);
		if (dragonKnightData == null)
		{
			return;
		}
		// Maximum spirit starts from the stamina value of the knight's level in config, and the
		// final number comes from GetFinalData with the stamina property and calc keys.
		DragonKnightLevelInfo dragonKnightLevelInfo = ConfigManager.inst.DB_DragonKnightLevel.GetByLevel(dragonKnightData.Level);
		string baseValueKey = "prop_dragon_knight_dungeon_stamina_base_value";
		int baseValue = dragonKnightLevelInfo.dungeonStamina;
		int spiritMax = dragonKnightData.GetFinalData(baseValueKey, baseValue, "calc_dragon_knight_dungeon_stamina");
		// Outside the dungeon, spirit is shown as full (for example 120/120). Only inside the
		// dungeon does the stored Spirit value count.
		long spiritNow = dragonKnightData.IsInDungeon ? dragonKnightData.Spirit : spiritMax;
		dungeonSpirit.text = string.Format("{0}/{1}", spiritNow, spiritMax);
		dungeonLevel.text = Utils.XLAT("dragon_knight_floors_explored") + (dragonKnightDungeonData != null ? dragonKnightDungeonData.CurrentLevel : 0L);
		dungeonEnterButtonText.text = Utils.XLAT(dragonKnightData.IsInDungeon ? "dragon_knight_uppercase_continue_exploring" : "dragon_knight_uppercase_explore");
		dungeonYourRank.text = Utils.XLAT("leader_board_rank") + (_myRank > 0 ? _myRank.ToString() : "-");

		// The 0/0 case is drawn as a full bar instead of dividing. Otherwise 30 of 120, for
		// example, gives 0.25.
		if (spiritNow == spiritMax && spiritMax == 0)
		{
			spiritProgress.value = 1f;
		}
		else
		{
			spiritProgress.value = spiritNow/(float)spiritMax;
		}
		
		// The timer row is visible only while time remains. OnSecondHandler hides it at zero but
		// never shows it again, so only this method brings it back.
		long endTime = dragonKnightData.CurrentDungeonEndTime - NetServerTime.inst.ServerTimestamp;
		NGUITools.SetActive(dungeonEndTime.transform.parent.gameObject, endTime > 0);

		// The portrait gender is read from PlayerData rather than from the database record fetched
		// above.
		string fileDir = PlayerData.inst.dragonKnightData.Gender == DragonKnightGender.Male ? "dk_portrait_male" : "dk_portrait_female";
		BuilderFactory.Instance.HandyBuild(dungeonPlayerTexture, "Texture/DragonKnight/Portrait/" + fileDir, null, false, true, string.Empty);

		ItemStaticInfo dungeonFinishItemStaticInfo = ConfigManager.inst.DB_Items.GetItem("item_dungeon_finish");
		if (dungeonFinishItemStaticInfo != null)
		{
			dungeonFinishName.text = Utils.XLAT("dragon_knight_recall_button");
			BuilderFactory.Instance.HandyBuild(dungeonFinishTexture, dungeonFinishItemStaticInfo.ImagePath, null);
		}

		// The finish hint and the enter button are always set to opposite states.
		NGUITools.SetActive(dungeonFinishHint.gameObject, IsDungeonReset());
		NGUITools.SetActive(dungeonEnterButton.gameObject, !IsDungeonReset());
	}

	/// <summary>
	/// Rebuilds the ranking list from _dungeonRankList. Each entry is read as a Hashtable whose
	/// fields start as empty strings and zero, and UpdateData fills them from the matching keys.
	/// Rows get rank i + 1, so the first entry shows as rank 1. The no-rank tip is shown when the
	/// list is null or empty.
	/// </summary>
	private void ShowDungeonRankingContent()
	{
		ClearData();
		if (null != _dungeonRankList && _dungeonRankList.Count > 0)
		{
			for (int i = 0; i < _dungeonRankList.Count; ++i)
			{
				string name = string.Empty;
				string acronym = string.Empty;
				string portrait = string.Empty;
				string icon = string.Empty;
				long level = 0;
				long lordTitleId = 0;
				Hashtable data = _dungeonRankList[i] as Hashtable;
				DatabaseTools.UpdateData(data, "name", ref name);
				DatabaseTools.UpdateData(data, "acronym", ref acronym);
				DatabaseTools.UpdateData(data, "portrait", ref portrait);
				DatabaseTools.UpdateData(data, "icon", ref icon);
				DatabaseTools.UpdateData(data, "level", ref level);
				DatabaseTools.UpdateData(data, "lord_title", ref lordTitleId);
				DungeonRankItemRenderer itemRenderer = CreateItemRenderer(name, acronym, portrait, icon, lordTitleId, level, i + 1);
				_itemDict.Add(i, itemRenderer);
			}
			NGUITools.SetActive(noRankTipsNode, false);
		}
		else
		{
			NGUITools.SetActive(noRankTipsNode, true);
		}
		Reposition();
	}

	#endregion

	#region Event Methods

	private void OnDungeonDataUpdated(DragonKnightDungeonData dungeonData)
	{
		UpdateUI();
	}

	//远征被外部调用结束了，客户端无消息通知，需要watch DragonKnightData来判断结束
	private void OnDragonKnightDataUpdated(DragonKnightData dragonKnightData)
	{
		// Only an end time of zero or below triggers a refresh. Other knight updates are left to
		// the per-second tick.
		if (dragonKnightData.CurrentDungeonEndTime <= 0)
		{
			UpdateUI();
		}
	}

	private void OnDungeonReset(object data) {
		UpdateUI();
	}

	/// <summary>
	/// Runs every second from the Oscillator, and the time argument is unused. The remaining time
	/// is recomputed from server time; an end 90 seconds ahead formats 90 seconds. IsDungeonReset
	/// is re-evaluated so the enter button returns as soon as the cooldown passes.
	/// </summary>
	private void OnSecondHandler(int time)
	{
		DragonKnightData dragonKnightData = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
		if (dragonKnightData != null)
		{
			long dungeonLeftTime = dragonKnightData.CurrentDungeonEndTime - NetServerTime.inst.ServerTimestamp;
			dungeonEndTime.text = Utils.FormatTime(dungeonLeftTime, true, false, true);
			if (dungeonLeftTime <= 0)
			{
				NGUITools.SetActive(dungeonEndTime.transform.parent.gameObject, dungeonLeftTime > 0);
			}
			dungeonEnterButtonText.text = Utils.XLAT(dragonKnightData != null && dragonKnightData.IsInDungeon ? "dragon_knight_uppercase_continue_exploring" : "dragon_knight_uppercase_explore");
		}
		NGUITools.SetActive(dungeonFinishHint.gameObject, IsDungeonReset());
		NGUITools.SetActive(dungeonEnterButton.gameObject, !IsDungeonReset());
	}
	#endregion

	#region Event Handlers
	/// <summary>
	/// Each subscription here has a matching removal in RemoveEventHandler, which OnHide calls. A
	/// missed removal would keep this popup receiving updates while hidden.
	/// </summary>
	private void AddEventHandler()
	{
		Oscillator.Instance.secondEvent += OnSecondHandler;
		DBManager.inst.DB_DragonKnightDungeon.onDataUpdate += OnDungeonDataUpdated;
		DBManager.inst.DB_DragonKnight.onDataUpdate += OnDragonKnightDataUpdated;
		MessageHub.inst.GetPortByAction("dragon_knight_dungeon_time_out").AddEvent(OnDungeonReset);
	}
	
	private void RemoveEventHandler()
	{
		// The Oscillator instance is touched only if it is still available.
		if (Oscillator.IsAvailable)
			Oscillator.Instance.secondEvent -= OnSecondHandler;
		DBManager.inst.DB_DragonKnightDungeon.onDataUpdate -= OnDungeonDataUpdated;
		DBManager.inst.DB_DragonKnight.onDataUpdate -= OnDragonKnightDataUpdated;
		MessageHub.inst.GetPortByAction("dragon_knight_dungeon_time_out").RemoveEvent(OnDungeonReset);
	}
	#endregion
}
