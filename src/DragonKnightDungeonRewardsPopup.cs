/*
 * Shows the dungeon ranking rewards from config as a pooled list, with a hint counting down to the
 * ranking's finish time. OnShow stores that time, subscribes the hint refresh to the per-second
 * tick and builds the list. OnHide unsubscribes and returns every row to the pool.
 */
using System.Collections.Generic;
using UI;
using I2.Loc;

public class DragonKnightDungeonRewardsPopup : UI.Popup
{
	public class Parameter : Popup.PopupParameter
	{
		public long rankFinishTime;
	}

	public UILabel rankFinishHint;
	public UIScrollView scrollView;
	public UITable table;
	public UnityEngine.GameObject itemPrefab;
	public UnityEngine.GameObject itemRoot;

	private long _rankFinishTime;
	private Dictionary<int, DungeonRewardItemRenderer> _itemDict = new Dictionary<int, DungeonRewardItemRenderer>();
	private GameObjectPool _itemPool = new GameObjectPool();

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		
		Parameter parameter = orgParam as Parameter;
		if (parameter != null)
		{
			_rankFinishTime = parameter.rankFinishTime;
		}
		
		_itemPool.Initialize(itemPrefab, itemRoot);
		
		AddEventHandler();
		UpdateTips();
		UpdateUI();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		
		RemoveEventHandler();
		ClearData();
	}

	#region 事件监听
	private void AddEventHandler()
	{
		Oscillator.Instance.secondEvent += OnSecondEvent;
	}

	private void RemoveEventHandler()
	{
		Oscillator.Instance.secondEvent -= OnSecondEvent;
	}

	private void OnSecondEvent(int time)
	{
		UpdateTips();
	}
	#endregion

	#region UI Events
	public void OnCloseBtnPressed()
	{
		UIManager.inst.ClosePopup(ID);
	}
	#endregion

	/// <summary>
	/// The remaining time is the finish timestamp minus the current server time. It is formatted
	/// and inserted as parameter "1" of the localized text, so the hint counts down once per
	/// second.
	/// </summary>
	private void UpdateTips()
	{
		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("1", Utils.FormatTime(_rankFinishTime - NetServerTime.inst.ServerTimestamp, true, false, true));
		rankFinishHint.text = ScriptLocalization.GetWithPara("event_finishes_num", para, true);
	}

	/// <summary>
	/// Builds one row per reward entry in config order, keyed by index. A null list leaves the
	/// table empty.
	/// </summary>
	private void UpdateUI()
	{
		ClearData();

		List<DungeonRankingRewardInfo> dataList = ConfigManager.inst.DB_DungeonRankingReward.GetDungeonRankingRewardInfoList();
		if (dataList != null)
		{
			for (int i = 0; i < dataList.Count; ++i)
			{
				DungeonRewardItemRenderer itemRenderer = CreateItemRenderer(dataList[i]);
				_itemDict.Add(i, itemRenderer);
			}
		}

		Reposition();
	}

	#region Logic Methods

	private DungeonRewardItemRenderer CreateItemRenderer(DungeonRankingRewardInfo itemInfo)
	{
		UnityEngine.GameObject obj = _itemPool.AddChild(table.gameObject);
		obj.SetActive(true);
		
		DungeonRewardItemRenderer itemRenderer = obj.GetComponent<DungeonRewardItemRenderer>();
		itemRenderer.SetData(itemInfo);
		return itemRenderer;
	}

	/// <summary>
	/// Each renderer clears its own content before its object is deactivated and released to the
	/// pool.
	/// </summary>
	private void ClearData()
	{
		foreach (var item in _itemDict)
		{
			item.Value.ClearData();
			UnityEngine.GameObject obj = item.Value.gameObject;
			obj.SetActive(false);
			_itemPool.Release(obj);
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
	#endregion
}
