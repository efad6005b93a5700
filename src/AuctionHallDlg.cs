/*
 * Holds one auction type's lots and outbid gold in an AuctionData built from each
 * auction:getAuction reply, and shows the lot at the _selected index. OnShow resets the index to
 * the first lot and loads. Every load replaces _auctionData as a whole and redraws through
 * UpdateUI. A successful bid reloads the whole auction instead of patching one lot, so the shown
 * price and the player's own bid come from the server. Taking back gold only zeroes the local
 * amount, and the record button fetches today's results before opening its popup with them.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// The auction hall of one auction type: loads its lots and the outbid gold waiting to be taken
/// back, shows one lot at a time, bids the least step over its price, and opens today's results
/// and the player's bidding history.
/// </summary>
public class AuctionHallDlg : Dialog
{
	/// <summary>
	/// Only the auction type is carried. When OnShow gets no Parameter, the type from the previous
	/// show stays.
	/// </summary>
	public class Parameter : Dialog.DialogParameter
	{
		public AuctionHelper.AuctionType auctionType;
	}

	public ItemIconRenderer itemIcon;

	public UILabel itemName;

	public UILabel itemCount;

	public UILabel currentPrice;

	public UILabel yourPrice;

	public UILabel remainedTime;

	public UILabel returnGold;

	public GameObject noAuctionNode;

	private AuctionHelper.AuctionType _auctionType;

	private AuctionData _auctionData;

	/// <summary>
	/// Index into AuctionItemInfoList of the lot on screen. Only OnShow, which resets it to 0, and
	/// OnNextLotPressed change it; a reload keeps it.
	/// </summary>
	private int _selected;

	public AuctionData Data => _auctionData;

	/// <summary>
	/// Null before the first load has arrived, or when the index is past the list, for example
	/// index 3 after a reload that brought 2 lots. Every handler below checks this before touching
	/// a lot.
	/// </summary>
	public AuctionItemInfo SelectedItem => _auctionData != null && _selected < _auctionData.AuctionItemInfoList.Count ? _auctionData.AuctionItemInfoList[_selected] : null;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		Parameter parameter = orgParam as Parameter;
		if (parameter != null)
		{
			_auctionType = parameter.auctionType;
		}
		_selected = 0;
		LoadAuction();
	}

	/// <summary>
	/// The base body shared by every auction request; the bid adds index and price to it.
	/// </summary>
	private Hashtable Request()
	{
		Hashtable postData = new Hashtable();
		postData.Add("uid", PlayerData.inst.uid);
		postData.Add("type", (int)_auctionType);
		return postData;
	}

	private void LoadAuction()
	{
		MessageHub.inst.GetPortByAction("auction:getAuction").SendRequest(Request(), delegate(bool ret, object data)
		{
			Hashtable response = data as Hashtable;
			// A failed call or a reply that is not a table leaves the previous data and screen as
			// they were.
			if (!ret || response == null)
			{
				return;
			}
			long returnGoldAmount = 0L;
			DatabaseTools.UpdateData(response, "return_gold", ref returnGoldAmount);
			List<AuctionItemInfo> items = new List<AuctionItemInfo>();
			ArrayList itemArray = response["items"] as ArrayList;
			if (itemArray != null)
			{
				for (int i = 0; i < itemArray.Count; i++)
				{
					// Entries that are not tables are skipped, so the list can be shorter than the
					// reply's array.
					if (itemArray[i] is Hashtable item)
					{
						items.Add(ParseItem(item, new AuctionItemInfo()));
					}
				}
			}
			_auctionData = new AuctionData(_auctionType, returnGoldAmount, items);
			UpdateUI();
		}, true);
	}

	private AuctionItemInfo ParseItem(Hashtable item, AuctionItemInfo info)
	{
		long mine = 0L;
		DatabaseTools.UpdateData(item, "index", ref info.itemIndex);
		DatabaseTools.UpdateData(item, "item_id", ref info.itemId);
		DatabaseTools.UpdateData(item, "count", ref info.itemCount);
		DatabaseTools.UpdateData(item, "remain_time", ref info.itemRemainedTime);
		DatabaseTools.UpdateData(item, "price", ref info.itemCurrentPrice);
		DatabaseTools.UpdateData(item, "min_add", ref info.itemMinAddAmount);
		DatabaseTools.UpdateData(item, "my_price", ref info.itemYourBidPrice);
		DatabaseTools.UpdateData(item, "artifact_id", ref info.itemArtifactId);
		DatabaseTools.UpdateData(item, "is_mine", ref mine);
		// is_mine arrives as a number, and any value above 0 sets isYourBiddingPrice.
		info.isYourBiddingPrice = mine > 0;
		// The type is taken from the dialog, not read from the reply.
		info.auctionType = _auctionType;
		return info;
	}

	private void UpdateUI()
	{
		AuctionItemInfo item = SelectedItem;
		// The empty node shows exactly when there is no lot to draw; the return gold is refreshed
		// either way.
		NGUITools.SetActive(noAuctionNode, item == null);
		returnGold.text = _auctionData.ReturnGoldAmount.ToString();
		if (item == null)
		{
			return;
		}
		itemIcon.SetData(item.itemId);
		ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item.itemId);
		// An item id missing from the config gives an empty name.
		itemName.text = info != null ? info.LocName : string.Empty;
		itemCount.text = "x" + item.itemCount;
		currentPrice.text = item.itemCurrentPrice.ToString();
		yourPrice.text = item.itemYourBidPrice.ToString();
		remainedTime.text = Utils.FormatTime(item.itemRemainedTime, true);
	}

	public void OnNextLotPressed()
	{
		if (_auctionData != null && _auctionData.AuctionItemInfoList.Count > 0)
		{
			// Wraps to the first lot after the last one: with 3 lots, index 2 goes to 0.
			_selected = (_selected + 1) % _auctionData.AuctionItemInfoList.Count;
			UpdateUI();
		}
	}

	/// <summary>Bids the least step over the lot's current price.</summary>
	public void OnBidBtnPressed()
	{
		AuctionItemInfo item = SelectedItem;
		if (item == null)
		{
			return;
		}
		Hashtable postData = Request();
		postData.Add("index", item.itemIndex);
		// The price sent is the current price plus the minimum step, for example 1000 + 50 = 1050;
		// no other amount can be chosen here.
		postData.Add("price", item.itemCurrentPrice + item.itemMinAddAmount);
		MessageHub.inst.GetPortByAction("auction:bid").SendRequest(postData, delegate(bool ret, object data)
		{
			if (ret)
			{
				// Reloading refreshes every lot, every price and the return gold after the bid.
				LoadAuction();
			}
		}, true);
	}

	public void OnReturnGoldBtnPressed()
	{
		MessageHub.inst.GetPortByAction("auction:returnGold").SendRequest(Request(), delegate(bool ret, object data)
		{
			if (ret)
			{
				// Set to zero locally instead of reloading; _auctionData must already be loaded
				// when the button is pressed.
				_auctionData.ReturnGoldAmount = 0L;
				UpdateUI();
			}
		}, true);
	}

	/// <summary>Today's finished lots, in the record popup.</summary>
	public void OnRecordBtnPressed()
	{
		MessageHub.inst.GetPortByAction("auction:getTodayAuction").SendRequest(Request(), delegate(bool ret, object data)
		{
			List<AuctionRecordItemInfo> records = new List<AuctionRecordItemInfo>();
			// The reply is read as a bare array, not a table; anything else opens the popup with
			// an empty list.
			ArrayList recordArray = data as ArrayList;
			if (recordArray != null)
			{
				for (int i = 0; i < recordArray.Count; i++)
				{
					if (recordArray[i] is Hashtable record)
					{
						AuctionRecordItemInfo info = new AuctionRecordItemInfo();
						DatabaseTools.UpdateData(record, "item_id", ref info.itemId);
						DatabaseTools.UpdateData(record, "artifact_id", ref info.itemArtifactId);
						DatabaseTools.UpdateData(record, "count", ref info.itemCount);
						DatabaseTools.UpdateData(record, "time", ref info.itemWinTime);
						DatabaseTools.UpdateData(record, "price", ref info.itemWinPrice);
						DatabaseTools.UpdateData(record, "name", ref info.winerName);
						records.Add(info);
					}
				}
			}
			UIManager.inst.OpenPopup("Auction/AuctionHallRecordPopup", new AuctionHallRecordPopup.Paramter
			{
				auctionType = _auctionType,
				auctionRecordItemInfoList = records
			});
		}, true);
	}

	public void OnHistoryBtnPressed()
	{
		// Only the type is passed to the history popup; nothing is fetched here.
		UIManager.inst.OpenPopup("Auction/AuctionHallHistoryPopup", new AuctionHallHistoryPopup.Parameter
		{
			auctionType = _auctionType
		});
	}
}
