/*
 * Shows one alliance member as a row, with their portrait and name and a fixed grid of item slots
 * holding that member's still-requesting marketplace entries. FeedData stores the member record,
 * subscribes to the shared payload's market change relay, and then draws the header and the slots.
 * Each market change reloads the member's entries and request flag from the marketplace table,
 * then destroys and rebuilds the slots. A click opens a popup or shows a toast, depending on whose
 * row it is. Dispose destroys the slots and unsubscribes.
 */
using System;
using UnityEngine;
using DB;
using System.Collections.Generic;
using UI;

/// <summary>
/// Passed by reference into the popups this row opens, so goods and the flag reloaded on it are
/// seen by them too.
/// </summary>
public class MutualAidMemberData
{
	public AllianceMemberData memberData;
	public List<MarketPlaceData> memberGoods;
	/// <summary>
	/// True only when the member has at least one marketplace entry that is still requesting.
	/// </summary>
	public bool hasSendRequest;
};

public class MutualAidMemberRender : MonoBehaviour
{
	/// <summary>
	/// This many slots are always created: requesting entries past the sixth are not shown, and
	/// spare slots get no data.
	/// </summary>
	private const int MAX_GOODS_COUNT = 6;

	public UITexture playerIcon;
	public UILabel playerName;
	public GameObject itemTemplate;
	public UIGrid grid;

	private MutualAidMemberData memberData = null;
	private List<MutualAidItemIconRender> renderList = new List<MutualAidItemIconRender>();

	public void FeedData(MutualAidMemberData data)
	{
		if (null == data)
			return;
		this.memberData = data;
		AddEventHandler();
		UpdateUI();
		InitGoodsItems();
	}

	private void AddEventHandler()
	{
		MutualAidPayload.Instance.MarketDBChangedEvent += OnMarketDBChangedHandler;
	}

	private void RemoveEventHandler()
	{
		MutualAidPayload.Instance.MarketDBChangedEvent -= OnMarketDBChangedHandler;
	}

	private void OnMarketDBChangedHandler()
	{
		List<MarketPlaceData> ret = DB.DBManager.inst.DB_MarketPlace.GetMarketPlaceDatas(this.memberData.memberData.uid);
		this.memberData.memberGoods = ret;
		// An empty list gives false without calling IsRequesting.
		this.memberData.hasSendRequest = ret.Count > 0 && MutualAidPayload.Instance.IsRequesting(ret) ? true : false;
		// The old slots must be removed first, since InitGoodsItems appends a fresh set on every
		// call.
		ClearData();
		InitGoodsItems();
	}

	public void OnItemClickedHandler()
	{
		if (null != memberData)
		{
			// The local player's own row opens their request popup; another member's row opens the
			// send popup only when that member has an open request.
			if (memberData.memberData.uid == PlayerData.inst.uid)
			{
				MutualAidRequestPopup.Parameter p = new MutualAidRequestPopup.Parameter();
				p.memberData = memberData;
				UIManager.inst.OpenPopup("Alliance/MutualAidRequestPopup", p);
			}
			else if (memberData.hasSendRequest)
			{
				MutualAidSentPopup.Parameter p = new MutualAidSentPopup.Parameter();
				p.memberData = memberData;
				UIManager.inst.OpenPopup("Alliance/MutualAidSentPopup", p);
			}
			else
			{
				UIManager.inst.toast.Show(Utils.XLAT("marketplace_item_trade_no_requests_description"), null, 3f, false);
			}
		}
	}

	private void UpdateUI()
	{
		UserData userData = DBManager.inst.DB_User.Get(memberData.memberData.uid);
		if (null != userData)
		{
			// user name
			playerName.text = userData.userName;

			// portrait
			Utils.SetPortrait(playerIcon, userData.PortraitPath);
		}
	}

	private void InitGoodsItems()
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
			GameObject go = GameObject.Instantiate(itemTemplate);
			go.transform.parent = grid.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.SetActive(true);
			MutualAidItemIconRender itemRender = go.GetComponent<MutualAidItemIconRender>();
			if (requestedGoods.Count > 0 && i < requestedGoods.Count)
			{
				// The slot shows what is still outstanding. For example, 10 requested with 4
				// received shows 6.
				itemRender.SetData(requestedGoods[i].ItemId, (int)(requestedGoods[i].ItemNum - requestedGoods[i].ReceiveNum));
			}
			renderList.Add(itemRender);
		}
		grid.Reposition();
	}

	public void RepositionChilds()
	{
		grid.Reposition();
	}

	void ClearData()
	{
		for (int i = 0; i < renderList.Count; i++)
		{
			// Destroy takes effect at the end of the frame, so detaching and hiding the slot first
			// takes it out of the grid at once.
			renderList[i].transform.parent = null;
			renderList[i].gameObject.SetActive(false);
			GameObject.Destroy(renderList[i].gameObject);
		}
		renderList.Clear();
	
	}

	public void Dispose()
	{
		ClearData();
		RemoveEventHandler();
	}
					
}
