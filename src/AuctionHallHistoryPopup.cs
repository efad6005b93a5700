/*
 * Shows the player's bidding history for one auction type. OnShow takes the type from the
 * parameter and prepares the row pool, then ShowAuctionHistoryContent hides both tips, returns old
 * rows to the pool and sends an "auction:getHistory" request with the player's uid and the type.
 * Its callback turns each returned entry into an AuctionHistoryItemInfo and sorts the entries
 * newest first. It then builds one pooled row per entry, keyed by position in _itemDict, or shows
 * the empty tip. ClearData returns every row to the pool on hide and before each reload.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class AuctionHallHistoryPopup : Popup
{
	public class Parameter : Popup.PopupParameter
	{
		public AuctionHelper.AuctionType auctionType;
	}

	public UILabel panelTitle;

	public UILabel panelTip;

	public UILabel noAuctionHistoryTip;

	public UIScrollView scrollView;

	public UITable table;

	public GameObject itemPrefab;

	public GameObject itemRoot;

	private AuctionHelper.AuctionType _auctionType;

	/// <summary>
	/// Rows now on screen, keyed by their index in the sorted list. ClearData empties it before
	/// each fill, so the index keys start again at 0.
	/// </summary>
	private Dictionary<int, AuctionHallHistoryItemRenderer> _itemDict = new Dictionary<int, AuctionHallHistoryItemRenderer>();

	private GameObjectPool _itemPool = new GameObjectPool();

	
	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		Parameter parameter = orgParam as Parameter;
		if (parameter != null)
		{
			// If the parameter is missing or of another type, the auction type from the previous
			// showing is kept.
			_auctionType = parameter.auctionType;
		}
		// The pool must be set up before ShowAuctionHistoryContent, which takes rows from it.
		_itemPool.Initialize(itemPrefab, itemRoot);
		ShowAuctionHistoryContent();
	}

	
	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		ClearData();
	}

	
	public void OnCloseBtnPressed()
	{
		UIManager.inst.ClosePopup(ID);
	}

	private void ShowAuctionHistoryContent()
	{
		panelTitle.text = Utils.XLAT("exchange_uppercase_bidding_history");
		if (panelTip != null)
		{
			NGUITools.SetActive(panelTip.gameObject, false);
		}
		NGUITools.SetActive(noAuctionHistoryTip.gameObject, false);
		ClearData();
		Hashtable postData = new Hashtable();
		postData.Add("uid", PlayerData.inst.uid);
		postData.Add("type", (int)_auctionType);
		List<AuctionHistoryItemInfo> auctionHistoryList = new List<AuctionHistoryItemInfo>();
		// Rows are built only inside this callback, once the response arrives. Until then the
		// popup shows the title with both tips hidden.
		MessageHub.inst.GetPortByAction("auction:getHistory").SendRequest(postData, delegate(bool ret, object data)
		{
			ArrayList histories = data as ArrayList;
			if (histories != null)
			{
				for (int i = 0; i < histories.Count; i++)
				{
					Hashtable history = histories[i] as Hashtable;
					if (history != null)
					{
						// These defaults hold unless UpdateData overwrites them from the entry.
						long historyType = -1L;
						long historyTime = 0L;
						ArrayList historyParams = new ArrayList();
						Dictionary<string, string> para = new Dictionary<string, string>();
						DatabaseTools.UpdateData(history, "type", ref historyType);
						DatabaseTools.UpdateData(history, "time", ref historyTime);
						DatabaseTools.CheckAndParseOrgData(history["params"], out historyParams);
						// Key "0" holds the age of the entry, server time minus its time, which
						// GetHistoryFormatTime reads as seconds. The entry's own params follow
						// under "1", "2" and so on, each passed through XLAT; two params fill keys
						// "1" and "2".
						para.Add("0", GetHistoryFormatTime(NetServerTime.inst.ServerTimestamp - historyTime));
						if (historyParams != null)
						{
							for (int j = 0; j < historyParams.Count; j++)
							{
								string param = historyParams[j].ToString();
								para.Add((j + 1).ToString(), Utils.XLAT(param));
							}
						}
						auctionHistoryList.Add(new AuctionHistoryItemInfo((AuctionHelper.AuctionHistoryType)((int)historyType), historyTime, para));
					}
				}
			}
			// Compares b to a, so the largest time, the newest entry, comes first.
			auctionHistoryList.Sort((AuctionHistoryItemInfo a, AuctionHistoryItemInfo b) => b.HistoryTime.CompareTo(a.HistoryTime));
			if (auctionHistoryList.Count > 0)
			{
				for (int k = 0; k < auctionHistoryList.Count; k++)
				{
					AuctionHallHistoryItemRenderer itemRenderer = CreateItemRenderer(auctionHistoryList[k]);
					_itemDict.Add(k, itemRenderer);
				}
				// The layout is delayed 0.01 s, so the scroll check for panelTip just below reads
				// shouldMoveVertically before this Reposition has run.
				Utils.ExecuteInSecs(0.01f, delegate
				{
					Reposition();
				});
				if (panelTip != null)
				{
					NGUITools.SetActive(panelTip.gameObject, scrollView.shouldMoveVertically);
				}
			}
			else
			{
				NGUITools.SetActive(noAuctionHistoryTip.gameObject, true);
			}
		}, true);
	}

	/// <summary>
	/// Splits a span of seconds into whole days, hours within the day and minutes within the hour,
	/// dropping leftover seconds. For example, 90061 gives 25 total hours, so 1 day and 1 hour, and
	/// 61 seconds past the hour, so 1 minute. Zero days or hours become empty strings, but zero
	/// minutes still print. A negative span of -100 gives empty days and hours and -1 minutes,
	/// which is also left empty.
	/// </summary>
	private string GetHistoryFormatTime(long historyTime)
	{
		long days = historyTime / 3600 / 24;
		long hours = historyTime / 3600 % 24;
		long minutes = historyTime % 3600 / 60;
		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("d", (days <= 0) ? string.Empty : (days + Utils.XLAT("chat_time_day")));
		para.Add("h", (hours <= 0) ? string.Empty : (hours + Utils.XLAT("chat_time_hour")));
		para.Add("m", (minutes < 0) ? string.Empty : (minutes + Utils.XLAT("chat_time_min")));
		return I2.Loc.ScriptLocalization.GetWithPara("chat_time_display", para);
	}

	/// <summary>
	/// The only caller passes no flag, so every history row gets a dividing line.
	/// </summary>
	private AuctionHallHistoryItemRenderer CreateItemRenderer(AuctionHistoryItemInfo itemInfo, bool showDividingLine = true)
	{
		GameObject itemGo = _itemPool.AddChild(table.gameObject);
		itemGo.SetActive(true);
		AuctionHallHistoryItemRenderer itemRenderer = itemGo.GetComponent<AuctionHallHistoryItemRenderer>();
		itemRenderer.SetData(itemInfo, showDividingLine);
		return itemRenderer;
	}

	/// <summary>
	/// Each row is deactivated and released to the pool before the dictionary and pool are cleared.
	/// </summary>
	private void ClearData()
	{
		foreach (KeyValuePair<int, AuctionHallHistoryItemRenderer> pair in _itemDict)
		{
			GameObject itemGo = pair.Value.gameObject;
			itemGo.SetActive(false);
			_itemPool.Release(itemGo);
		}
		_itemDict.Clear();
		_itemPool.Clear();
	}

	/// <summary>
	/// Lays the table out at once and resets the scroll position, then turns the scroll view's
	/// object off and on again.
	/// </summary>
	private void Reposition()
	{
		table.repositionNow = true;
		table.Reposition();
		scrollView.ResetPosition();
		scrollView.gameObject.SetActive(false);
		scrollView.gameObject.SetActive(true);
	}
}
