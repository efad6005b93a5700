/*
 * Fills one joined slot of a rally or reinforcement list from the stored march record: the owner's
 * name, portrait, level, troop count, dragon, military hero cards, and either a march progress bar
 * or an arrival tip. SetData must run first, because it stores march_id and Data, and RefreshUI,
 * OnClickHandler, RecallMarch and Speeduphandler look the march up again by that id. A click on a
 * filled slot toggles an expanded panel and decides whether the disband row shows. After a short
 * delay it resizes the background and calls OnOpenCallBackDelegate so the parent table can lay
 * itself out again. Clear drops that callback and the troop items.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using I2.Loc;

public class AllianceRallyJoinedSlotItem : MonoBehaviour
{
	public UITexture playerIcon;
	public UILabel playerName;
    public UILabel playerLevel;
	public UILabel troopsCount;
	public UIProgressBar progressBar;
	public UILabel progressLabel;
	public UIButton speedUpBt;
	public UILabel tip;
	public UISprite dragonIcon;
    public UISprite dragonPhantomIcon;
    public GameObject OpenContent;
	public GameObject dragonContent;
	public UISprite openBg;
	public UISprite normalBg;
	/// <summary>
	/// Rally context read by every branch below: defense flag, target, joined state, rally type and
	/// ownership. AllianceRallySlotItem also assigns it directly for empty and locked slots, so
	/// OnClickHandler can read it even when SetData never ran.
	/// </summary>
	public RallyInfoData Data { get; set; }
	public DragonUIInfo dragonInfo;
	public UILabel noDragonLabel;
	public MarchTroopsUIInfo marchInfo;
	public UITable childContainer;//需要手动刷新reposition
	public UIButton disband;
	private List<AllianceRallyTroopItem> troopItems = new List<AllianceRallyTroopItem>();
	/// <summary>
	/// A value of 0 or less means the slot holds no march; OnClickHandler then shows a toast
	/// instead of expanding.
	/// </summary>
	private long march_id = 0;

	/// <summary>
	/// Flipped on each click of a filled slot, and read in the delayed resize to choose between the
	/// collapsed and the expanded height.
	/// </summary>
	private bool isOpen = false;
    public Action OnOpenCallBackDelegate;

	public UILabel superDescLabel;

	public GameObject leaderFlag;

    public ParliamentHeroItemExtList heroList;

	/// <summary>
	/// Only the first expansion uses the first-time padding in OnClickHandler; later expansions use
	/// the other padding.
	/// </summary>
	private bool fistTime = true;
	/// <summary>
	/// Starts true, so a slot counts as locked unless AllianceRallySlotItem.Empty sets it to false;
	/// a click then shows the slot-limit toast rather than the already-joined toast.
	/// </summary>
	public bool isLock = true;

	public void SetData(long march_id, RallyInfoData data)
	{
		this.march_id = march_id;
		Data = data;
		// The march is expected to exist here; its owner uid keys the user, hero, rally-leader and
		// legend card lookups below.
		MarchData marchData = DBManager.inst.DB_March.Get (march_id);
		JobHandle job = JobManager.Instance.GetJob (marchData.jobId);
		troopsCount.text = marchData.troopsInfo.totalCount.ToString ();
		UserData userData = DBManager.inst.DB_User.Get (marchData.ownerUid);
        RallyData rallyData = DBManager.inst.DB_Rally.Get(Data.DataID);

        // The leader description and flag show only on a super rally whose march belongs to the
        // rally's owner, found through Data.DataID.
        if (marchData.IsSuperRally() && marchData.ownerUid == rallyData.ownerUid) {
            superDescLabel.gameObject.SetActive (true);
			leaderFlag.gameObject.SetActive (true);
        } else {
            superDescLabel.gameObject.SetActive (false);
			leaderFlag.gameObject.SetActive (false);
        }

		if (userData != null){
			playerName.text = userData.userName;

			string str_PortraitPath = UserData.GetPortraitIconPath (userData.portrait);
			CustomIconLoader.Instance.requestCustomIcon(playerIcon, str_PortraitPath, userData.Icon);
			LordTitlePayload.Instance.ApplyUserAvator (playerIcon, userData.LordTitle);
		}
		
		DB.HeroData heroData =  DBManager.inst.DB_hero.Get (marchData.ownerUid);
		// The level label is optional; it shows the owner's hero level, or stays blank when no
		// hero record exists.
		if (playerLevel != null) {
			if (heroData != null) {
				playerLevel.text = string.Empty + heroData.level;
			} else {
				playerLevel.text = string.Empty;
			}
		}

		// The sub-parts are filled before the table reposition below, so the table measures
		// populated content.
		RefreshUI ();
		RefreshTroops ();
		RefreshDragon ();
        RefreshHeroCards();

		// Disband stays hidden at this point; OnClickHandler decides whether its row shows when
		// the slot expands.
		NGUITools.SetActive (disband.gameObject, false);
		childContainer.repositionNow = true;
		childContainer.Reposition ();
		NGUITools.SetActive (speedUpBt.gameObject, false);
		// Speed-up shows only while marching. For an attack rally the player must have joined; for
		// a defense the player must own the march or be the target. RefreshUI repeats the same
		// rule on every tick.
		if (marchData.state == DB.MarchData.MarchState.marching) {
			if (!Data.IsDefense) {
				NGUITools.SetActive (speedUpBt.gameObject, Data.IsJoined);
			} else {
				if (marchData.ownerUid == PlayerData.inst.uid || Data.TargetID == PlayerData.inst.uid) {
					NGUITools.SetActive(speedUpBt.gameObject, true);
				}
			}
		}
	}

	/// <summary>
	/// Runs through Refresh once per second from the container, and returns without changes if the
	/// march record is gone.
	/// </summary>
	void RefreshUI()
	{
		MarchData marchData = DBManager.inst.DB_March.Get (march_id);
        if (marchData == null)
        {
            return;
        }

		JobHandle job = JobManager.Instance.GetJob (marchData.jobId);
		
		NGUITools.SetActive (speedUpBt.gameObject, false);
		if (marchData.state == DB.MarchData.MarchState.marching) {
			if (!Data.IsDefense) {
				NGUITools.SetActive (speedUpBt.gameObject, Data.IsJoined);
			} else {
				if (marchData.ownerUid == PlayerData.inst.uid || Data.TargetID == PlayerData.inst.uid) {
					NGUITools.SetActive(speedUpBt.gameObject, true);
				}
			}
			
			
			// While marching with no job found, the progress bar and tip keep whatever state they
			// already had.
			if (job != null) {
				if (!job.IsFinished ()) {
					NGUITools.SetActive (progressBar.gameObject, true);
					NGUITools.SetActive (tip.gameObject, false);
					// The bar shows elapsed time as a fraction of the job. For example, a 300 s
					// job with 120 s left gives 0.4, then 1 - 0.4 = 0.6.
					float value = job.LeftTime() / (float)(job.Duration ());
					value = 1f - value;
					progressBar.value = value;

					string tipStr = string.Empty;
					if (!Data.IsDefense) {
						tipStr = ScriptLocalization.Get ("id_rally_marching", true);
					} else {
						tipStr = ScriptLocalization.Get ("id_reinforce_marching", true);
					}
					
					progressLabel.text = tipStr + " " + Utils.FormatTime (job.LeftTime (), false, false, true);
				} else {
					NGUITools.SetActive (progressBar.gameObject, false);
					NGUITools.SetActive (tip.gameObject, true);
					tip.text = ScriptLocalization.Get ("id_rally_arrived", true);
				}
			}
		} else {
			// Once the march is no longer marching, an attack shows "arrived" and a defense shows
			// "reinforced".
			NGUITools.SetActive (progressBar.gameObject, false);
			NGUITools.SetActive (tip.gameObject, true);
			if (!Data.IsDefense) {
				tip.text = ScriptLocalization.Get ("id_rally_arrived", true);
			} else {
				tip.text = ScriptLocalization.Get ("war_rally_uppercase_reinforced", true);
			}
		}
	}
	
	public void OnClickHandler()
	{
		// An empty or locked slot never expands; it only explains why it cannot be used.
		if (march_id <= 0) {
			RallyData rallyData = DBManager.inst.DB_Rally.Get (Data.DataID);
			// For a locked slot the toast depends on rally type: GVE and RAB rallies have their
			// own max-slots text, and any other type, or a missing rally record, uses the generic
			// lock text.
			if (isLock) {
				string tip = ScriptLocalization.Get ("toast_rally_slot_lock_tip", true);
				if (rallyData != null) {
					if (rallyData.type == RallyData.RallyType.TYPE_RALLY_GVE) {
						tip = ScriptLocalization.Get ("toast_gve_rally_max_slots", true);
					} else if (rallyData.type == RallyData.RallyType.TYPE_RALLY_RAB) {
						tip = ScriptLocalization.Get ("toast_portal_monster_rally_max_slots", true);
					}
				}
				UIManager.inst.toast.Show (tip, null);
			} else {
				// Without a rally record there is nothing joined to report, so no toast is shown.
				if (rallyData != null && rallyData.isJoined) {
					string join_tip;
					if (rallyData.IsSuperRally ()) {
						join_tip = "toast_mega_rally_already_joined";
					} else {
						join_tip = "toast_rally_already_joined_tip";
					}
					string tip = ScriptLocalization.Get (join_tip, true);
					UIManager.inst.toast.Show (tip, null);
				}
			}
			return;
		}
		// If the march has vanished, the click is ignored and isOpen keeps its value.
		if (DBManager.inst.DB_March.Get (march_id) == null) {
			return;
		}
		isOpen = !isOpen;
		NGUITools.SetActive (OpenContent, isOpen);
		// The background stays hidden until the delayed callback below has set its new height.
		NGUITools.SetActive(normalBg.gameObject, false);
		 MarchData marchData = DBManager.inst.DB_March.Get (march_id);

		NGUITools.SetActive(disband.transform.parent.gameObject, false);
		// Who sees the disband row. On a defense, the march owner or the defended player sees it.
		// On an attack, nobody sees it once the rally is being called back; otherwise only the
		// rally owner sees it, and only on other players' marches.
		if (Data.IsDefense)
		{
			if (marchData.ownerUid == PlayerData.inst.userData.uid || Data.TargetID == PlayerData.inst.uid)
			{
				NGUITools.SetActive(disband.transform.parent.gameObject, true);
			}
		}
		else
		{
			if (Data.IsCallBack)
			{
				NGUITools.SetActive(disband.transform.parent.gameObject, false);
			}
			else
			{
				if (Data.IsMyRally && marchData.ownerUid != PlayerData.inst.uid)
				{
					NGUITools.SetActive(disband.transform.parent.gameObject, true);
				}
			}
		}
		// The delay lets the content toggled above take effect before the widget bounds are
		// measured.
		Utils.ExecuteInSecs (0.01f, delegate() {
			if (!isOpen) {
				// The collapsed slot always goes back to a fixed height of 255.
				normalBg.height = 255;
			} else {
				Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(transform, false);
				if (disband.transform.parent.gameObject.activeSelf) {
					if(fistTime){
						fistTime = false;
						// With a measured height of 400 and the disband row visible, the first
						// expansion gives 550 and later ones give 430. Without that row they give
						// 400 and 480.
						normalBg.height = (int)bound.size.y+150;
					}else {
						normalBg.height = (int)bound.size.y+30;
					}
				} else {
					if(fistTime){
						fistTime = false;
						normalBg.height = (int)bound.size.y;
					}else {
						normalBg.height = (int)bound.size.y+80;
					}
				}
			}
			NGUITools.SetActive(normalBg.gameObject, true);
			// This refits the parent's collider to the new size, so clicks keep matching the
			// resized slot.
			NGUITools.AddWidgetCollider (transform.parent.gameObject);
			childContainer.Reposition ();

			// The container's handler repositions its table so the rows below move with this
			// slot's new height.
			if (OnOpenCallBackDelegate != null)
			{
				OnOpenCallBackDelegate();
			}
		});
	}
	
	void RefreshHeroCards()
    {
		MarchData marchData = DBManager.inst.DB_March.Get(march_id);
		// Only the owner's cards whose parliament hero is Military and has an assigned position
		// are passed to the hero list.
		List<LegendCardData> cardList = DBManager.inst.DB_LegendCard.GetLegendCardDataListByUid(marchData.ownerUid);
		List<LegendCardData> parCardList = new List<LegendCardData> ();
		for (int i = 0; i < cardList.Count; ++i) {
			ParliamentHeroInfo heroInfo = ConfigManager.inst.DB_ParliamentHero.Get (cardList [i].LegendId);
			ParliamentInfo pos = ConfigManager.inst.DB_Parliament.Get (heroInfo.ParliamentPosition.ToString());
			if (heroInfo.positionType == (int)HeroCardPositionType.Military && cardList [i].PositionAssigned) {
				parCardList.Add (cardList [i]);
			}
		}

		Vector3 heroScale = heroList.transform.localScale;
		heroScale.x = heroScale.y = 0.7f;
		// The list is hidden only when the owner has no cards at all. If the owner has cards but
		// none pass the filter, the list is still shown at 0.7 scale with an empty set.
		if(null == cardList || cardList.Count == 0){
			heroList.gameObject.SetActive(false);
		}else{
			heroList.transform.localScale = heroScale;
			heroList.gameObject.SetActive(true);
			heroList.SetData (parCardList);
		}
	}

	void RefreshTroops()
	{
		marchInfo.SetData (march_id);
	}
	
	void RefreshDragon()
	{
		MarchData marchData = DBManager.inst.DB_March.Get(march_id);
		// GVE and RAB rallies pass "attack_monster" to the dragon view; every other type passes
		// "attack".
		string actvityName = Data.Type == RallyInfoData.RallyDataType.GVE || Data.Type == RallyInfoData.RallyDataType.RAB ? "attack_monster" : "attack";
        NGUITools.SetActive(dragonInfo.gameObject, marchData.withDragon);
        // Real and phantom dragon icons are toggled independently. The "no dragon" label shows
        // whenever the march carries no dragon.
        NGUITools.SetActive(dragonIcon.gameObject, marchData.HasRealDragon());
        NGUITools.SetActive(dragonPhantomIcon.gameObject, marchData.HasPhantomDragon());
        NGUITools.SetActive(noDragonLabel.gameObject, !marchData.withDragon);
        if (marchData.withDragon && marchData.withDragon)
        {
            dragonInfo.SetDragon(marchData.dragonId, actvityName, (int)marchData.dragon.tendency, marchData.dragon.level, marchData.dragon.phantomEndTime);
        }
	}

	/// <summary>
	/// Three paths. The rally owner confirms, then sends rally:repatriate naming the march owner.
	/// The defended player confirms for an incoming reinforcement that is still marching, then asks
	/// the server to send it back and refreshes rally details on success; otherwise that player's
	/// troops are sent home directly. Anyone else can only recall their own march.
	/// </summary>
	public void RecallMarch()
	{
		MarchData marchData = DBManager.inst.DB_March.Get (march_id);
		if (Data.IsMyRally) {
			UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter{
				title = ScriptLocalization.Get ("id_uppercase_confirm", true),
				description = ScriptLocalization.Get ("war_rally_repatriate_confirmation", true),
				leftButtonClickEvent = null,
				rightButtonClickEvent = delegate {
					Hashtable postData = new Hashtable ();
					postData.Add ("uid", PlayerData.inst.uid);
					postData.Add ("rally_id", Data.DataID);
					postData.Add ("cancel_uid", marchData.ownerUid);
					RequestManager.inst.SendRequest ("rally:repatriate", postData);
				}
			});
		} else if (Data.TargetID == PlayerData.inst.uid)
		{
			if (marchData.state == MarchData.MarchState.marching && 
				marchData.type == MarchData.MarchType.reinforce)
			{
				UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter{
					title = ScriptLocalization.Get ("account_warning_title", true),
					description = ScriptLocalization.Get ("send_troops_back_description", true),
					leftButtonClickEvent = null,
					rightButtonClickEvent = delegate {
						MessageHub.inst.GetPortByAction("PVP:sendIncomingReinforceBack").SendRequest(Utils.Hash("uid",PlayerData.inst.uid, "march_id",marchData.marchId, "back_uid", marchData.ownerUid), delegate (bool ret, object orgData) {
							if (ret)
							{
								PlayerData.inst.allianceWarManager.RequestRefreshRallyDetail();
							}
						}, true);
					}
				});
			}
			else
			{
				GameEngine.Instance.marchSystem.SendTroopHome(marchData.ownerUid);
			}
		}
        else
        {
			if (marchData.ownerUid == PlayerData.inst.uid)
			{
				GameEngine.Instance.marchSystem.Recall(march_id);
			}
        }
	}

	/// <summary>
	/// This only refreshes the time-dependent progress and tip, not the player, dragon or hero
	/// data.
	/// </summary>
	public void Refresh()
	{
		RefreshUI ();
	}

	/// <summary>
	/// The popup receives the current march record, looked up again by march_id.
	/// </summary>
	public void Speeduphandler()
	{
		MarchSpeedUpPopup.Parameter parameter = new MarchSpeedUpPopup.Parameter ();
		parameter.marchData = DBManager.inst.DB_March.Get (march_id);
		UIManager.inst.OpenPopup ("MarchSpeedUpPopup", parameter);
	}

	/// <summary>
	/// Each troop item releases its icon and is hidden before its component is destroyed, and the
	/// open callback is dropped so a cleared slot no longer notifies the container.
	/// </summary>
	public void Clear()
	{
		for (int i =0; i<troopItems.Count; ++i) {
			AllianceRallyTroopItem item = troopItems[i];
			item.Clear();
			NGUITools.SetActive(item.gameObject, false);
			Destroy(item);
		}
		troopItems.Clear();
		OnOpenCallBackDelegate = null;
	}
}
