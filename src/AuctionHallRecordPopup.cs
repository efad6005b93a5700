/*
 * Lists finished auction records that the caller supplies in the parameter, so no request is sent.
 * OnShow stores the type and list and prepares the row pool. ShowRecordContent then returns old
 * rows to the pool, picks a title by auction type and builds one pooled row per record. It shows a
 * placeholder when the list is null or empty, then lays the table out right away.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class AuctionHallRecordPopup : Popup
{
	/// <summary>
	/// The caller provides both the auction type and the records to show.
	/// </summary>
	public class Paramter : Popup.PopupParameter
	{
		public AuctionHelper.AuctionType auctionType;

		public List<AuctionRecordItemInfo> auctionRecordItemInfoList;
	}

	public GameObject noAuctionRecordNode;

	public UILabel panelTitle;

	public UIScrollView scrollView;

	public UITable table;

	public GameObject itemPrefab;

	public GameObject itemRoot;

	private AuctionHelper.AuctionType _auctionType;

	private List<AuctionRecordItemInfo> _auctionRecordItemInfoList;

	private Dictionary<int, AuctionRecordItemRenderer> _itemDict = new Dictionary<int, AuctionRecordItemRenderer>();

	private GameObjectPool _itemPool = new GameObjectPool();

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		Paramter parameter = orgParam as Paramter;
		if (parameter != null)
		{
			_auctionType = parameter.auctionType;
			_auctionRecordItemInfoList = parameter.auctionRecordItemInfoList;
		}
		_itemPool.Initialize(itemPrefab, itemRoot);
		ShowRecordContent();
	}

	public void OnCloseBtnPressed()
	{
		UIManager.inst.ClosePopup(ID);
	}

	private void ShowRecordContent()
	{
		ClearData();
		// Public and world auctions share a title. Any other type keeps whatever title the label
		// already has.
		switch (_auctionType)
		{
		case AuctionHelper.AuctionType.PUBLIC_AUCTION:
		case AuctionHelper.AuctionType.WORLD_AUCTION:
			panelTitle.text = Utils.XLAT("exchange_auction_uppercase_auction_history");
			break;
		case AuctionHelper.AuctionType.NON_PUBLIC_AUCTION:
			panelTitle.text = Utils.XLAT("exchange_black_market_uppercase_black_market_history");
			break;
		}
		if (_auctionRecordItemInfoList != null)
		{
			for (int i = 0; i < _auctionRecordItemInfoList.Count; i++)
			{
				AuctionRecordItemRenderer itemRenderer = CreateItemRenderer(_auctionRecordItemInfoList[i]);
				// Keys are list indexes. ClearData runs first, so they never collide with earlier
				// rows.
				_itemDict.Add(i, itemRenderer);
			}
		}
		// A null list and an empty list both show the placeholder.
		NGUITools.SetActive(noAuctionRecordNode, _auctionRecordItemInfoList == null || !(_auctionRecordItemInfoList.Count > 0));
		// Layout runs straight away because the records arrive with the parameter rather than from
		// a request.
		Reposition();
	}

	/// <summary>
	/// Rows are released only here, at the start of the next ShowRecordContent. This class does
	/// nothing with them on hide.
	/// </summary>
	private void ClearData()
	{
		foreach (KeyValuePair<int, AuctionRecordItemRenderer> item in _itemDict)
		{
			GameObject itemObject = item.Value.gameObject;
			itemObject.SetActive(false);
			_itemPool.Release(itemObject);
		}
		_itemDict.Clear();
		_itemPool.Clear();
	}

	private void Reposition()
	{
		table.repositionNow = true;
		table.Reposition();
		scrollView.ResetPosition();
		scrollView.gameObject.SetActive(false);
		scrollView.gameObject.SetActive(true);
	}

	private AuctionRecordItemRenderer CreateItemRenderer(AuctionRecordItemInfo itemInfo)
	{
		GameObject itemObject = _itemPool.AddChild(table.gameObject);
		itemObject.SetActive(true);
		AuctionRecordItemRenderer itemRenderer = itemObject.GetComponent<AuctionRecordItemRenderer>();
		itemRenderer.SetData(itemInfo);
		return itemRenderer;
	}
}
