/*
 * Shows the finals result dialog. OnShow takes the group data from its Parameter, subscribes to
 * item data changes and the one-second tick, and builds the UI; OnHide unsubscribes and returns
 * the rows to the pool. UpdateUI sorts the alliances by rank, puts the first one in the champion
 * slot and places the rest in pooled rows numbered from 2. ShowMainUI fills the cheer-up item
 * count and icon, the title and the winning kingdom hint, and runs again on every item change,
 * while OnSecond refreshes the activity status text.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;
using I2.Loc;
using UI;

/// <summary>
/// 决赛结果界面
/// </summary>
public class PeakednessBattleFinalsResultDlg : UI.Dialog
{
    /// <summary>
    /// Adds no members and reuses the base parameter's groupData.
    /// </summary>
    public class Parameter : PeakednessBattleGroupResultDlg.Parameter
    { }

    #region setting

    // 道具数量
    [SerializeField] protected UILabel _labelPropCount = null;
    // 道具图标
    [SerializeField] protected UITexture _textureProp = null;
    // 状态描述
    [SerializeField] protected UILabel _labelStatus = null;
    // 结果描述
    [SerializeField] protected UILabel _labelResultHint = null;
    // 标题
    [SerializeField] protected UILabel _labelTitle = null;
    // 冠军Slot
    [SerializeField] protected PeakednessBattleGroupSlot _finialBattleChampion = null;
    // ScrollView
    [SerializeField] protected UIScrollView _scrollView = null;
    // table
    [SerializeField] protected UITable _table = null;
    // 序列预制体
    [SerializeField] protected GameObject _itemPrefab = null;

    #endregion

    #region data

    // 小组数据
    PeakednessBattleGroupData _groupData = null;

    // 序列数据表
    protected Dictionary<long, PeakednessBattleGroupSlot> _itemDict = new Dictionary<long, PeakednessBattleGroupSlot>();
    // 池子对象
    protected GameObjectPool _itemPool = new GameObjectPool();

    #endregion

    void Start()
    {
        UIViewport viewport = GetComponentInChildren<UIViewport>();
        if (null != viewport)
        {
            // The viewport renders through the shared 2D UI camera when one is present under the
            // dialog.
            viewport.sourceCamera = UIManager.inst.ui2DCamera;
        }
    }

    #region lifecycle

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // If the parameter is not this dialog's type, _groupData keeps whatever it held before.
        Parameter tmpparam = orgParam as Parameter;
        if (tmpparam != null)
        {
            _groupData = tmpparam.groupData;
        }

        _itemPrefab.SetActive(false);
        _finialBattleChampion.gameObject.SetActive(false);
        AddEventHandler();
        UpdateUI();

        // Called once right away so the status text is filled before the first one-second tick.
        OnSecond(0);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        RemoveEventHandler();
        ClearData();
    }


    #endregion

    #region private

    private void ClearData()
    {
		foreach (KeyValuePair<long, PeakednessBattleGroupSlot> pair in _itemDict) {
            GameObject go = pair.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();

        _itemPool.Clear();
    
    }

    private void Reposition()
    {
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    PeakednessBattleGroupSlot GenerateSlot()
    {
        _itemPool.Initialize(_itemPrefab, _table.gameObject);
        _itemPrefab.SetActive(false);
        GameObject go = _itemPool.AddChild(_table.gameObject);
        go.SetActive(true);

        PeakednessBattleGroupSlot slot = go.GetComponent<PeakednessBattleGroupSlot>();
        return slot;
    }

    /// <summary>
    /// Sorts by ascending rank, so rank 1 comes first and becomes the champion.
    /// </summary>
    int SortByRank(PeakednessBattleGroupAllianceData data1, PeakednessBattleGroupAllianceData data2)
    {
        return data1.rank.CompareTo(data2.rank);
    }

    /// <summary>
    /// 更新UI
    /// </summary>
    private void UpdateUI()
    {
        ClearData();
        if (_groupData != null && _groupData.allianceDataList != null)
        {
            _groupData.allianceDataList.Sort(SortByRank);
            // Rows start at 2 because element 0 goes to the champion slot; with 4 alliances, rows
            // 2, 3 and 4 show elements 1, 2 and 3, and with a single alliance no rows are made.
            for (int i1 = 2; i1 <= _groupData.allianceDataList.Count; ++i1)
            {
                PeakednessBattleGroupSlot slot = GenerateSlot();
                slot.SetData(i1, RoundType.Finals, PeakednessBattleGroupResultDlg.GroupType.BATTLE_GROUP_RESULT,
                            _groupData.allianceDataList[i1 - 1], false, false);
                _itemDict[i1] = slot;
            }
        }
        Reposition();

        // The champion slot was hidden in OnShow and is shown only when at least one alliance
        // exists.
        if (_groupData != null && _groupData.allianceDataList != null && _groupData.allianceDataList.Count > 0)
        {
            _finialBattleChampion.gameObject.SetActive(true);
            _finialBattleChampion.SetData(1, RoundType.Finals, PeakednessBattleGroupResultDlg.GroupType.BATTLE_GROUP_RESULT,
                            _groupData.allianceDataList[0], false, false);
        }

        ShowMainUI();
    }

    private void ShowMainUI()
    {
        _labelPropCount.text = Utils.FormatThousands(PeakednessBattlePayload.Instance.CheerupShopCostItemCurrentCount.ToString());
        BuilderFactory.Instance.HandyBuild(_textureProp, PeakednessBattlePayload.Instance.CheerupShopCostItemImagePath, null, true, true);

        Dictionary<string, string> paraMap = new Dictionary<string, string>();
        paraMap.Add("0", Utils.XLAT("event_kingdom_conquest_final_group_name"));
        _labelTitle.text = ScriptLocalization.GetWithPara("event_kingdom_conquest_group_result", paraMap, true);

        // With no alliances the result hint is not set and keeps its previous text.
        if (_groupData != null && _groupData.allianceDataList != null && _groupData.allianceDataList.Count > 0)
        {
            paraMap.Clear();
            paraMap.Add("0", _groupData.allianceDataList[0].worldId.ToString());
            _labelResultHint.text = ScriptLocalization.GetWithPara("event_kingdom_conquest_self_ultimate_victory_description", paraMap, true);
        }       
    }

	//是否已助威
    private bool HasSupportKingdomWin(ref long supportWorldId)
    {
        // Reports the first alliance flagged as cheered before, writing its worldId; otherwise it
        // returns false with the id left at 0.
        supportWorldId = 0;
		if (_groupData != null){
			if (_groupData.allianceDataList != null)
			{
				for (int i1 = 0; i1 < _groupData.allianceDataList.Count; ++i1) {
					if (_groupData.allianceDataList[i1].IsCheerupBefore) {
						supportWorldId = _groupData.allianceDataList[i1].worldId;
						return true;
					}
				}
			}
		}
        return false;
    }


    #endregion

    #region handler

    /// <summary>
    /// The changed item's id is not checked, so any item change refreshes the count and the rest of
    /// the main UI.
    /// </summary>
    private void OnItemDataChanged(long itemId)
    {
        ShowMainUI();
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
        Oscillator.Instance.secondEvent += OnSecond;
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
        Oscillator.Instance.secondEvent -= OnSecond;
    }

    private void OnSecond(int time)
    {
        _labelStatus.text = ActivityManager.Intance.PeakednessBattle.StatusDescription;
    }

    #endregion

    #region event

    public void OnCheerupShopClick()
    {
        PeakednessBattlePayload.Instance.ShowCheerupShop();
    }

    public void OnRankClick()
    {
        PeakednessBattlePayload.Instance.ShowLeaderboard();
    }

    #endregion
}
