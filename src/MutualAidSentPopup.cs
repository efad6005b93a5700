/*
 * Popup for sending items to a member with open requests. The left grid holds a fixed set of
 * slots, and those with data hold the member's still-requesting entries. Picking one fills the
 * right panel with its group, the item, the sender's owned count, and a slider capped at the most
 * that can be sent. The cap is the smallest of three values: the requester's outstanding count,
 * the sender's owned count, and what the group's send weight limit still allows. Marketplace
 * changes for the local player and item table updates reload the member's entries. Depending on
 * the result, the panel refreshes the selection, moves to another requesting slot, or shows an
 * empty state. Send posts the chosen item and count through the shared payload.
 */
using System;
using UnityEngine;
using DB;
using UI;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;

public class MutualAidSentPopup : UI.Popup
{
	private const int MAX_GOODS_COUNT = 6;
	public class Parameter : UI.Popup.PopupParameter
	{
		public MutualAidMemberData memberData;
	}

	public UILabel title;
	public UILabel playerName;
	public UITexture playerIcon;
	public UIGrid grid;
	public UILabel rightTitle;
	public UILabel leftDes;
	public UILabel itemName;
	public UILabel itemCount;
	public UILabel owendCount;
	public StandardProgressBar progressBar;
	public UIButton sendBtn;
	public UILabel totalLabel;
	public ItemIconRenderer rightItemIcon;
	public GameObject goodsTemplate;
	public ItemIconRenderer emptyIcon;
	public UILabel emptyState;
	public GameObject itemDetails;

	private MutualAidMemberData memberData;
	/// <summary>
	/// The slider value, clamped to maxSendCount and sent as item_num.
	/// </summary>
	private long currentCount = 0;
	private long currentItemId = 0;
	private long maxSendCount = 0;
	private SendItemRender currentSelectedItem = null;
	private TradeAssistanceGroupInfo groupInfo;
	/// <summary>
	/// Weight the local player has already sent in the selected group, read from their own
	/// marketplace entry; 0 when they have none.
	/// </summary>
	private long senderSentWeight = 0;
	private long itemWeight = 0;
	/// <summary>
	/// Set before UpdateRightInfo whenever the slider must be reset to the range 0..max, and
	/// cleared once that reset is done.
	/// </summary>
	private bool firstsInit = false;
	private List<SendItemRender> renderList = new List<SendItemRender>();

	public override void OnOpen(UIControler.UIParameter orgParam = null)
	{
		base.OnOpen(orgParam);
		if (orgParam == null)
		{
			return;
		}
		Parameter p = orgParam as Parameter;
		memberData = p.memberData;
		this.title.text = Utils.XLAT("marketplace_item_trade_send_item_button");
		AddEventHandler();
		UpdateUI();
	}

	public override void OnClose(UIControler.UIParameter orgParam)
	{
		base.OnClose(orgParam);
		RemoveEventHandler();
		ClearData();
	}
	
	void UpdateUI()
	{
		UpdateMemerInfo();
		SetFirstSelected();
	}

	void UpdateMemerInfo()
	{
		UserData userData = DBManager.inst.DB_User.Get(memberData.memberData.uid);
		// user name
		playerName.text = userData.userName;
		// portrait
		Utils.SetPortrait(playerIcon, userData.PortraitPath);
		InitRequestedGoods();
	}

	private void SetFirstSelected()
	{
		// Slots are filled in order, so an empty first slot means there is nothing to select.
		if (renderList.Count > 0 && renderList[0].MarketData != null)
			this.OnGoodsItemClickedHandle(renderList[0]);
	}
	
	void InitRequestedGoods()
	{
		List<MarketPlaceData> ret = memberData.memberGoods;
		List<MarketPlaceData> requestedGoods = new List<MarketPlaceData>();
		for (int i = 0; i < ret.Count; i++)
		{
			if (ret[i].IsRequesting)
				requestedGoods.Add(ret[i]);
		}
		// equip default grid items.
		for (int i = 0; i < MAX_GOODS_COUNT; i++)
		{
			GameObject go = GameObject.Instantiate(goodsTemplate);
			go.transform.parent = grid.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.SetActive(true);
			SendItemRender itemRender = go.GetComponent<SendItemRender>();
			if (requestedGoods.Count > 0 && i < requestedGoods.Count)
			{
				// Only slots with data get the click handler, so blank slots do nothing when
				// clicked.
				itemRender.ItemSelectEvent += OnGoodsItemClickedHandle;
				itemRender.SetData(requestedGoods[i]);
			}
			renderList.Add(itemRender);
		}
		grid.Reposition();
	}

	private void OnGoodsItemClickedHandle(SendItemRender render)
	{
		// There are three cases: no selection yet, a different slot, or the same slot. Clicking
		// the same slot again returns early, so the panel and slider keep their state.
		if(null == currentSelectedItem)
		{
			currentSelectedItem = render;
			currentSelectedItem.Select = true;
		}
		else if (render != currentSelectedItem)
		{
			currentSelectedItem.Select = false;
			currentSelectedItem = render;
			currentSelectedItem.Select = true;
		}
		else
		{
			return;
		}
		// A new selection always resets the slider range.
		firstsInit = true;
		UpdateRightInfo();
	}

	void ClearData()
	{
		for (int i = 0; i < renderList.Count; i++)
		{
			renderList[i].transform.parent = null;
			renderList[i].gameObject.SetActive(false);
			renderList[i].ItemSelectEvent -= OnGoodsItemClickedHandle;
			GameObject.Destroy(renderList[i].gameObject);
		}
		renderList.Clear();
	}

	private void RefreshLeftSendWeight(long currentSentWeight)
	{
		Dictionary<string,string> param = new Dictionary<string, string>();
		// Fills three placeholders: the group title, the given weight, and the group's weight
		// limit.
		param.Add("0",groupInfo.LocTitle);
		param.Add("1",currentSentWeight.ToString());
		param.Add("2",groupInfo.SendWeightLimit.ToString());
		leftDes.text = ScriptLocalization.GetWithPara("marketplace_item_trade_category_remaining_sent_status",param, true);
	}
	
	void UpdateRightInfo()
	{
		long groupId = currentSelectedItem.MarketData.DataKey.GroupId;
		groupInfo = ConfigManager.inst.DB_TradeAssistanceGroup.Get(groupId);
		// An unknown group leaves the right panel as it was.
		if (null == groupInfo)
			return;
		rightTitle.text = groupInfo.LocTitle;
		MarketPlaceData myMarketData = DBManager.inst.DB_MarketPlace.GetMarketPlaceData(PlayerData.inst.uid, groupInfo.internalId);
		if (myMarketData != null)
			senderSentWeight = myMarketData.SendWeigth;
		else
			senderSentWeight = 0;
		RefreshLeftSendWeight(senderSentWeight);
		long currentItemId = currentSelectedItem.MarketData.ItemId;
		rightItemIcon.SetData(currentItemId, string.Empty, false, 0);
		ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(currentItemId);
		this.itemName.text = itemStaticInfo.LocName;
		long requestCount = currentSelectedItem.MarketData.ReceiveNum;
		long requestTotalCount = currentSelectedItem.MarketData.ItemNum;
		itemCount.text = Utils.XLAT("marketplace_item_trade_request_quantity_status");
		long ownedCount = ItemBag.Instance.GetItemCount(currentItemId);
		// dragon emblem
		int equipCount = DragonEmblemManager.Instance.GetEquipedCount(currentItemId);
		// For this group, equipped emblems are subtracted, so only spare ones count as available
		// to send.
		if (groupInfo.id == "dragon_emblem")
			ownedCount -= equipCount;
		Dictionary<string,string> param = new Dictionary<string, string>();
		param.Clear();
		param.Add("0", ownedCount.ToString());
		owendCount.text = ScriptLocalization.GetWithPara("marketplace_my_use_status",param, true);
		if (ownedCount == 0)
			owendCount.color = Color.red;
		else
			owendCount.color = Utils.GetColorFromHex(0xCFCFCFU);
		TradeAssistanceMainInfo c = ConfigManager.inst.DB_TradeAssistanceMain.Get(groupId, currentItemId);
		// The weight one item of this kind adds to the sender's total in its group.
		itemWeight = c.weight;

		long countByRequested = requestTotalCount - requestCount;
		long countByOwned = ownedCount;
		// Example: a limit of 100, 30 already sent, and an item weight of 20 give floor(70/20) =
		// 3. A sender already over the limit gets a negative result, which the next lines clamp to
		// 0.
		long countBySupport = Utils.FloorToLong((groupInfo.SendWeightLimit - senderSentWeight)*1.0/itemWeight);
		if (countBySupport < 0)
			countBySupport = 0;
		// Example: 5 still needed, 8 owned and 3 allowed by weight give a cap of 3.
		maxSendCount = CalMaxSendCount(countByRequested, countByOwned, countBySupport);
		this.totalLabel.text = string.Format("/{0}", maxSendCount);

		// Only a new selection or a data change resets the slider; other calls leave its position
		// alone.
		if (firstsInit)
		{
			firstsInit = false;
			progressBar.Init(0, maxSendCount);
		}

		// The weight text turns red when not even one more item of this kind fits under the limit.
		if (countBySupport < 1)
		{
			leftDes.color = Color.red;
		}
		else
		{
			leftDes.color = Utils.GetColorFromHex(0xCFCFCFU);
		}
		// Send is enabled only when both the cap and the current slider count are above zero.
		if (maxSendCount > 0)
		{
			if(currentCount > 0)
			{
				sendBtn.isEnabled = true;
			}
			else
			{
				sendBtn.isEnabled = false;
			}
		}
		else
		{
			sendBtn.isEnabled = false;
		}
	}

	private long CalMaxSendCount(long requesterLeftCount, long senderOwenCount, long senderSupportCount)
	{
		long ret = 0;
		ret = Math.Min(requesterLeftCount, senderOwenCount);
		ret = Math.Min(ret, senderSupportCount);
		return ret;
	}

	private void AddEventHandler()
	{
		progressBar.onValueChanged += OnProgressBarValueChanged;
		DB.DBManager.inst.DB_MarketPlace.onDataUpdate += OnMarketDBChanged;
		DB.DBManager.inst.DB_MarketPlace.onDataChanged += OnMarketDBChanged;
		DB.DBManager.inst.DB_Item.onDataUpdated += OnDataChangeHandler;
	}

	private void RemoveEventHandler()
	{
		progressBar.onValueChanged -= OnProgressBarValueChanged;
		DB.DBManager.inst.DB_MarketPlace.onDataUpdate -= OnMarketDBChanged;
		DB.DBManager.inst.DB_MarketPlace.onDataChanged -= OnMarketDBChanged;
		DB.DBManager.inst.DB_Item.onDataUpdated -= OnDataChangeHandler;
	}
	
	private void OnMarketDBChanged(DB.MarketPlaceDataKey dataKey)
	{
		// Reacts only to keys for the local player's own entries; changes to other players'
		// entries are ignored.
		if (dataKey.Uid == PlayerData.inst.uid)
		{
			firstsInit = true;
			RefreshDatas();
		}
	}

	private void OnDataChangeHandler(long itemId)
	{
		// Any item table update can change the owned count, so the item id is not checked.
		firstsInit = true;
		RefreshDatas();
	}
	
	private void RefreshDatas()
	{
		// This writes into the shared member record, so the row that opened the popup sees the
		// reload too.
		List<MarketPlaceData> ret = DBManager.inst.DB_MarketPlace.GetMarketPlaceDatas(memberData.memberData.uid);
		memberData.memberGoods = ret;
		// update data only
		for(int i = 0 ; i < ret.Count; i++)
		{
			for(int j = 0; j < renderList.Count; j++)
			{
				if (renderList[j].MarketData != null)
				{
					if (ret[i].ItemId == renderList[j].MarketData.ItemId)
					{
						renderList[j].SetData(ret[i]);
					}
				}
			}
		}

		bool ifCurrentRequesting = false;
		// Looks for the entry in the selected slot's group. With no selection or no match, the
		// flag stays false.
		for (int i = 0; i < ret.Count; i++)
		{
			if (currentSelectedItem != null && ret[i].DataKey.GroupId == currentSelectedItem.MarketData.DataKey.GroupId)
			{
				ifCurrentRequesting = ret[i].IsRequesting;
				break;
			}
		}

		// If the selected group is no longer requesting, the popup shows the empty state or moves
		// to another slot. Otherwise it either rebuilds from the empty state or just refreshes the
		// panel.
		if (!ifCurrentRequesting)
		{
			// all requests are supportted.
			if (AreAllRequestsSatisfied())
			{
				ShowEmptyState(true);
				ResetGoods();
			}
			else
			{
				// The index is taken before ResetGoods, because rebuilding replaces every slot
				// object.
				int indexOfCurrent = renderList.IndexOf(currentSelectedItem);
				ResetGoods();
				SendItemRender nextGoods = GetNextRequestingGoods(indexOfCurrent);
				if (null != nextGoods)
				{
					OnGoodsItemClickedHandle(nextGoods);
				}
			}
		}
		else
		{
			// Hidden details mean the empty state was showing, so a new request rebuilds the grid
			// and selects the first slot.
			if (!this.itemDetails.activeInHierarchy)
			{
				ShowEmptyState(false);
				ResetGoods();
				SetFirstSelected();
			}
			else 
				UpdateRightInfo();
		}
	}

	private void ResetGoods()
	{
		ClearData();
		InitRequestedGoods();
	}

	private void ShowEmptyState(bool show)
	{
		itemDetails.SetActive(!show);
		emptyState.text = Utils.XLAT("marketplace_nothing_needed_name");
		emptyState.gameObject.SetActive(show);
		emptyIcon.gameObject.SetActive(show);
		// The empty state also disables Send, and leaving it re-enables the button until
		// UpdateRightInfo sets it again.
		sendBtn.isEnabled = !show;
	}

	private bool AreAllRequestsSatisfied()
	{
		bool areByAll = true;
		// Is all goods supported ?
		List<MarketPlaceData> ret = DBManager.inst.DB_MarketPlace.GetMarketPlaceDatas(memberData.memberData.uid);
		for (int i = 0; i < ret.Count; i++)
		{
			if (ret[i].IsRequesting)
			{
				areByAll = false;
				break;
			}
		}
		return areByAll;
	}

	/// <summary>
	/// Collects the requesting entries from slots that have data. If the index is negative or past
	/// that count, it returns the slot at the position of the first such entry. Otherwise it
	/// returns the slot at the given index if that slot is requesting. Returns null when nothing
	/// matches.
	/// </summary>
	private SendItemRender GetNextRequestingGoods(int currentIndex)
	{
		SendItemRender nextGoods = null;

		List<MarketPlaceData> requestedDatas = new List<MarketPlaceData>();
		for (int i = 0; i < renderList.Count; i++)
		{
			if(renderList[i].MarketData != null && renderList[i].MarketData.IsRequesting)
			{
				requestedDatas.Add(renderList[i].MarketData);
			}
		}
		
		// Example: IndexOf gives -1 when nothing was selected, so the first branch runs.
		if(currentIndex < 0 || currentIndex > requestedDatas.Count - 1)
		{
			for (int i = 0; i < requestedDatas.Count; i++)
			{
				if (requestedDatas[i].IsRequesting)
				{
					nextGoods = renderList[i];
					break;
				}
			}
		}
		else if (renderList[currentIndex].MarketData != null && renderList[currentIndex].MarketData.IsRequesting)
		{
			nextGoods = renderList[currentIndex];
		}

		return nextGoods;
	}

	private void OnProgressBarValueChanged(long count)
	{
		// The slider may report more than the cap, so the value is clamped before it is stored.
		if (count > maxSendCount)
			count = maxSendCount;
		currentCount = count;
		if(currentCount > 0)
		{
			sendBtn.isEnabled = true;
		}
		else
		{
			sendBtn.isEnabled = false;
		}
		
		// Previews the total sent weight after this send. For example, 30 already sent plus 20 per
		// item times 2 shows 70 against the limit.
		long leftSendWeight = senderSentWeight;
		leftSendWeight += itemWeight * currentCount;
		RefreshLeftSendWeight(leftSendWeight);
	}

	public void OnSendBtnClicked()
	{
		Hashtable ht = new Hashtable();
		ht["item_id"] = currentSelectedItem.MarketData.ItemId;
		ht["item_num"] = currentCount;
		ht["to_uid"] = memberData.memberData.uid;
		MutualAidPayload.Instance.SendMarketPlace(ht, SendCallback);
	}

	/// <summary>
	/// Only a successful send shows a toast; the popup itself is not refreshed here.
	/// </summary>
	private void SendCallback(bool ret, object data)
	{
		if (ret)
		{
			UIManager.inst.toast.Show(Utils.XLAT("marketplace_item_trade_send_success_title"), null, 3f, false);
		}
	}

	public void OnCloseBtnClicked()
	{
		UIManager.inst.ClosePopup(ID);
	}
}
