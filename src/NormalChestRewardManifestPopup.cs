/*
 * Lists the rewards of one chest in a popup and lets the player claim them. OnShow reads the
 * Parameter passed by the opener, fills the title, tip and claim button, then builds one row per
 * positive reward from a prefab. Each resource and item row is also queued in
 * RewardsCollectionAnimator so that a claim can animate the collection. OnClaimClickHandler plays
 * that animation, calls the opener's claim callback and closes the popup; closing calls the
 * opener's close callback, and hiding destroys the rows.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UI;

public class NormalChestRewardManifestPopup : Popup {
    public UILabel title;
    public UIButton claimBt;
    public UITable table;
	public DailyActivyRewardItem rewardItemPrefab;
	public UIScrollView scrollView;
	public UILabel normalTip;
	private long reward_id;
	private List<DailyActivyRewardItem> items = new List<DailyActivyRewardItem>();
	/// <summary>
	/// Lord experience from the last build, kept so a claim can animate it.
	/// </summary>
	private int XPRewrds;
	private Parameter _parameter;
	/// <summary>
	/// Reward contents: item ids mapped to counts, resource types mapped to amounts, and three
	/// plain counts; zero or negative entries get no row.
	/// </summary>
	public class ChestRewardData{
		public Dictionary<int,int> items;
		public Dictionary<ResRewardsInfo.ResType, int> resources;
		public int lordExp;
		public int dragonExp;
		public int luckArcherCoin;
	}
	public class Parameter: Popup.PopupParameter{
		public bool canClaim;
		public ChestRewardData rewardData;
		public Action onCloseHandler;
		public Action onClaimHandler;
		public string title;
		public string tip;
	}
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
		// Null if the opener passed a different parameter type.
		_parameter = orgParam as Parameter;
        UpdateUI();
        AddEventHandler();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
		// Destroys the rows built by UpdateUI so that the next OnShow starts from an empty table.
		Clear ();
        RemoveEventHandler();
    }
	public override void OnClose(UIControler.UIParameter orgParam){
		base.OnClose(orgParam);
		if (_parameter.onCloseHandler != null) {
			_parameter.onCloseHandler();
		}
	}
    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }
	private void Clear(){
		foreach (var i in items) {
			i.Clear();
			NGUITools.SetActive(i.gameObject,false);
			UnityEngine.Object.Destroy(i.gameObject);
		}
		items.Clear ();
	}
    private void AddEventHandler()
    {
    }

    private void RemoveEventHandler()
    {
    }
   
    private void UpdateUI()
    {
		// Default title, replaced below when the parameter brings its own.
		title.text = I2.Loc.ScriptLocalization.Get("tavern_daily_activity_rewards_title");
		claimBt.isEnabled = _parameter.canClaim;
		if (!string.IsNullOrEmpty(_parameter.tip)) {
			NGUITools.SetActive(normalTip.gameObject,true);
			normalTip.text = _parameter.tip;
		}
		if (!string.IsNullOrEmpty(_parameter.title)) {
			title.text = _parameter.title;
		}
        CreateRewardItem();
        // Rows are added as children, so the table has to lay them out again and the scroll view
        // has to go back to its start.
        table.repositionNow = true;
        table.Reposition();
		scrollView.ResetPosition ();
    }
   

	private void CreateRewardItem(){
		// Empties the animator's queues so that only this chest's rewards are collected on claim.
		RewardsCollectionAnimator.Instance.Clear ();
		//to go through all the resources
		if (_parameter!=null && _parameter.rewardData.resources!=null) {
			foreach (var res in _parameter.rewardData.resources.Keys) {
				ResRewardsInfo.ResType resType = res;
				// The resource key is the enum name in lower case.
				string resKey = res + string.Empty;
				resKey = resKey.ToLower ();
				int resValue = _parameter.rewardData.resources[res];
				if (resValue > 0) {	  
					DailyActivyRewardItem go = GetItem();
					go.SetResource (resKey, resValue);
					ResRewardsInfo.Data data = new ResRewardsInfo.Data ();
					data.count = resValue;
					data.rt = resType;
					RewardsCollectionAnimator.Instance.Ress.Add (data);
				}
			}			
		}
		// Dragon experience below gets a row but is not queued for animation.
		if (_parameter.rewardData.lordExp > 0) {
			XPRewrds = _parameter.rewardData.lordExp;
			if (XPRewrds > 0) {				
				DailyActivyRewardItem go = GetItem();
				go.SetLordEXP (XPRewrds);
			}
		}

		if (_parameter.rewardData.dragonExp > 0) {
			int dexp = _parameter.rewardData.dragonExp;
			if (dexp > 0) {				
				DailyActivyRewardItem go = GetItem();
				go.SetDragonEXP (dexp);
			}
		}

		if (_parameter.rewardData.luckArcherCoin > 0) {
			// The coin reward is shown as the item set in the marksman data; no row appears when
			// that id is not positive.
			float coin = _parameter.rewardData.luckArcherCoin;
			int _itemId = MarksmanPayload.Instance.TempMarksmanData.PropsId;
			if (_itemId > 0) {
				DailyActivyRewardItem go = GetItem ();
				// The count comes from an int, so the ceiling leaves it unchanged: for example, 7
				// becomes 7.0f and then 7 again.
				go.SetItem (_itemId, Mathf.CeilToInt (coin));
				ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem (_itemId);
				ItemRewardInfo.Data data = new ItemRewardInfo.Data ();
				data.count = coin;
				data.icon = itemStaticInfo.ImagePath;
				RewardsCollectionAnimator.Instance.items.Add (data);
			}
		}

		
		if (_parameter.rewardData.items != null) {
			foreach(int id in _parameter.rewardData.items.Keys){
				int count = _parameter.rewardData.items[id];
				if (count > 0) {					
					DailyActivyRewardItem go = GetItem ();
					go.SetItem (id, Mathf.CeilToInt (count));
					ItemStaticInfo itemStaticInfo=ConfigManager.inst.DB_Items.GetItem(id);
				    ItemRewardInfo.Data data = new ItemRewardInfo.Data ();
					data.count = count;
					data.icon = itemStaticInfo.ImagePath;
					RewardsCollectionAnimator.Instance.items.Add (data);
				}				
			}
		}
	}



	/// <summary>
	/// Instantiates one row under the table and records it so that Clear can destroy it.
	/// </summary>
	private DailyActivyRewardItem GetItem(){
		GameObject go = NGUITools.AddChild (this.table.gameObject, rewardItemPrefab.gameObject);
		DailyActivyRewardItem item= go.GetComponent<DailyActivyRewardItem> ();
		items.Add(item);
		NGUITools.SetActive(go, true);
		return item;
	}
	
	public void OnClaimClickHandler(){
		// Plays the collection animation for the data that CreateRewardItem queued.
		RewardsCollectionAnimator.Instance.CollectItems();
		RewardsCollectionAnimator.Instance.CollectResource();
		if (XPRewrds != 0) {
			RewardsCollectionAnimator.Instance.CollectXP (XPRewrds);
		}
		AudioManager.Instance.PlaySound("sfx_city_daily_activity_reward",false);

		// The claim callback runs before the popup closes, so the opener learns of the claim
		// before its close callback fires from OnClose.
		if (_parameter != null && _parameter.onClaimHandler != null) {
			_parameter.onClaimHandler ();
		}
		this.OnCloseHandler ();
	}
}
