/*
 * Shows a two-column dialog with the groups of one round on the left and the alliances of the
 * selected group on the right. OnShow copies the Parameter fields, subscribes to item changes and
 * builds the title, the left list and the right list. Clicking a group or searching for a kingdom
 * id asks the server for data, replaces _groupData and rebuilds the right list. In PICK_GROUP mode
 * a picked alliance can be confirmed: the choice is sent to the server, the payload's callback is
 * told, and the dialog goes back. OnHide unsubscribes and returns all list items to the shared
 * pool.
 */
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;
using DB;

public class PeakednessBattleGroupResultDlg : Dialog
{
    /// <summary>
    /// groupType defaults to BATTLE_GROUP_RESULT when the caller leaves it unset.
    /// </summary>
    public class Parameter : Dialog.DialogParameter
    {
        public RoundType roundType;
        public PeakednessBattleGroupData groupData;
        public int replaceIndex;
        public int pickType;
        public long groupId;
        public GroupType groupType = GroupType.BATTLE_GROUP_RESULT;
    }

    /// <summary>
    /// PICK_GROUP turns on the confirm button and picking, and BATTLE_GROUP_RESULT chooses the
    /// round-specific title. Every other value gets the generic grouping title.
    /// </summary>
    public enum GroupType
    {
        PICK_GROUP,
        GROUP_RESULT,
        BATTLE_GROUP_RESULT,
        BATTLING
    }
    #region View Buidler
    [SerializeField]
    private UILabel _labelTitle;
    [SerializeField]
    private UIButton _buttonConfirm;
    [SerializeField]
    private UIInput _inputField;
    [SerializeField]
    private UILabel _labelResultStatus;
    [SerializeField]
    private UILabel _labelPropCount;
    [SerializeField]
    private UITexture _textureProp;
    [SerializeField]
    private UIScrollView _leftScrollView;
    [SerializeField]
    private UITable _leftTable;
    [SerializeField]
    private GameObject _leftItemPrefab;
    [SerializeField]
    private UIScrollView _rightScrollView;
    [SerializeField]
    private UITable _rightTable;
    [SerializeField]
    private GameObject _rightItemPrefab;
    #endregion

    private PeakednessBattleGroupResultDlg.GroupType _groupType;
    private RoundType _roundType;
    private PeakednessBattleGroupData _groupData;
    /// <summary>
    /// Both dictionaries are keyed by 1-based position. On the left the keys equal the group
    /// numbers, which is what lets ShowCategoryHighlight look a group up by its id.
    /// </summary>
    private Dictionary<long, Category> _leftItemDict = new Dictionary<long, Category>();
    private Dictionary<long, PeakednessBattleGroupSlot> _rightItemDict = new Dictionary<long, PeakednessBattleGroupSlot>();
    /// <summary>
    /// One pool serves both lists, so each Generate method first calls Initialize with its own
    /// prefab and parent.
    /// </summary>
    private GameObjectPool _itemPool = new GameObjectPool();
    /// <summary>
    /// Set only in PICK_GROUP mode and reset to null whenever the right list is rebuilt, so a pick
    /// has to be made again after changing groups or searching.
    /// </summary>
    private PeakednessBattleGroupAllianceData _curPickedGroupAllianceData;
    private int _replaceIndex;
    private int _pickType;
    private long _groupId;

    // Use this for initialization
    void Start()
    {
        // Points the child UIViewport, if there is one, at the shared UI 2D camera.
        var viewPort = GetComponentInChildren<UIViewport>();
        if (null != viewPort)
            viewPort.sourceCamera = UIManager.inst.ui2DCamera;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // When orgParam is not a Parameter, the fields keep the values from the previous show.
        Parameter parameter = orgParam as Parameter;
        if (parameter != null)
        {
            _groupType = parameter.groupType;
            _roundType = parameter.roundType;
            _groupData = parameter.groupData;
            _replaceIndex = parameter.replaceIndex;
            _pickType = parameter.pickType;
            _groupId = parameter.groupId;
        }
        // The item subscription is added here and removed in OnHide, so the two calls must stay
        // paired.
        AddEventHandler();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        RemoveEventHandler();
        ClearData();
    }

    private void ClearData()
    {
        ClearLeftData();
        ClearRightData();
    }

    private void ClearLeftData()
    {
        // Handlers are removed before release, because a pooled object that is reused would
        // otherwise call this dialog twice.
        foreach (var kv in _leftItemDict)
        {
            kv.Value.OnCategoryClicked -= OnLeftCategoryClicked;
            var go = kv.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _leftItemDict.Clear();
        _itemPool.Clear();
    }

    private void RepositionLeft()
    {
        // repositionNow is set and Reposition is then called at once, and ResetPosition scrolls
        // the view back to its start.
        _leftTable.repositionNow = true;
        _leftTable.Reposition();
        _leftScrollView.ResetPosition();
    }

    private Category GenerateLeftSlot() 
    {
        // The pool is re-initialized with the left prefab because the right list uses the same
        // pool with another prefab. The prefab is then deactivated so the template itself stays
        // hidden.
        _itemPool.Initialize(_leftItemPrefab, _leftTable.gameObject);
        _leftItemPrefab.SetActive(false);
        var go = _itemPool.AddChild(_leftTable.gameObject);
        go.SetActive(true);
        Category category = go.GetComponent<Category>();
        return category;
    }

    private void ClearRightData()
    {
        foreach (var kv in _rightItemDict)
        {
            kv.Value.OnGroupAlliancePicked -= OnGroupAlliancePicked;
            kv.Value.OnGroupAllianceSelectedStatusCleared -= OnGroupAllianceSelectedStatusCleared;
            var go = kv.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _rightItemDict.Clear();
        _itemPool.Clear();
        _curPickedGroupAllianceData = null;
    }

    private void RepositionRight()
    {
        _rightTable.repositionNow = true;
        _rightTable.Reposition();
        _rightScrollView.ResetPosition();
    }

    private PeakednessBattleGroupSlot GenerateRightSlot()
    {
        _itemPool.Initialize(_rightItemPrefab, _rightTable.gameObject);
        _rightItemPrefab.SetActive(false);
        var go = _itemPool.AddChild(_rightTable.gameObject);
        go.SetActive(true);
        PeakednessBattleGroupSlot slot = go.GetComponent<PeakednessBattleGroupSlot>();
        return slot;
    }

    private void UpdateUI()
    {
        ShowMainUI();
        ShowLeftUI();
        ShowRightUI();
    }

    private void ShowLeftUI()
    {
        ClearLeftData();
        if (_groupData != null)
        {
            // Groups are numbered 1 to totalGroupCount. The highlighted one is the group equal to
            // _groupId when _groupId is positive, and group 1 otherwise. For example, with 4
            // groups, _groupId 0 highlights group 1 and _groupId 3 highlights group 3.
            for (int i = 1; i <= _groupData.totalGroupCount; i++)
            {
                Category category = GenerateLeftSlot();
                category.SetData(i, "kingdom_conquest_group_name", 
                    _groupId > 0 ? i == _groupId : (i == 1), new string[] { i.ToString() });
                category.OnCategoryClicked += OnLeftCategoryClicked;
                _leftItemDict.Add(i, category);
            }
        }
        NGUITools.SetActive(_leftItemPrefab, false);
        RepositionLeft();
    }

    int SortByRank(PeakednessBattleGroupAllianceData dataA, PeakednessBattleGroupAllianceData dataB)
    {
        // Ascending, so rank 1 comes first.
        return dataA.rank.CompareTo(dataB.rank);
    }

    int SortByAllianceName(PeakednessBattleGroupAllianceData dataA, PeakednessBattleGroupAllianceData dataB)
    {
        return dataA.allianceName.CompareTo(dataB.allianceName);
    }

    int SortByAlliancePower(PeakednessBattleGroupAllianceData dataA, PeakednessBattleGroupAllianceData dataB)
    {
        // The arguments are swapped to give descending order, so the strongest alliance comes
        // first.
        return dataB.alliancePower.CompareTo(dataA.alliancePower);
    }

    private void ShowRightUI(long searchedWorldId = -1)
    {
        ClearRightData();

        if (_groupData != null && _groupData.allianceDataList != null)
        {
            // Sorts the list in place. Only the first entry's rank is checked: if it is positive
            // the list is sorted by rank, otherwise PICK_GROUP sorts by power and every other mode
            // sorts by name.
            if (_groupData.allianceDataList.Count > 0 && _groupData.allianceDataList[0].rank > 0)
            {
                _groupData.allianceDataList.Sort(SortByRank);
            }
            else if (_groupType == PeakednessBattleGroupResultDlg.GroupType.PICK_GROUP)
            {
                _groupData.allianceDataList.Sort(SortByAlliancePower);
            }
            else
            {
                _groupData.allianceDataList.Sort(SortByAllianceName);
            }

            // The index is 1-based, so slot i shows list element i-1. The default searchedWorldId
            // of -1 highlights no slot unless a search passed a real id.
            for (int i = 1; i <= _groupData.allianceDataList.Count; i++)
            {
                PeakednessBattleGroupSlot slot = GenerateRightSlot();
                slot.SetData(i, _roundType, _groupType, _groupData.allianceDataList[i - 1],
                    false, searchedWorldId == _groupData.allianceDataList[i - 1].worldId);
                slot.OnGroupAlliancePicked += OnGroupAlliancePicked;
                slot.OnGroupAllianceSelectedStatusCleared += OnGroupAllianceSelectedStatusCleared;
                _rightItemDict.Add(i, slot);
            }
        }

        NGUITools.SetActive(_rightItemPrefab, false);
        RepositionRight();
    }

    private void OnGroupAlliancePicked(PeakednessBattleGroupAllianceData groupAllianceData)
    {
        // Picks made outside PICK_GROUP are ignored.
        if (_groupType == PeakednessBattleGroupResultDlg.GroupType.PICK_GROUP)
            _curPickedGroupAllianceData = groupAllianceData;
    }

    /// <summary>
    /// Clears the selected look on every right-hand slot, whichever slot raised the event.
    /// </summary>
    private void OnGroupAllianceSelectedStatusCleared()
    {
        foreach (var kv in _rightItemDict)
        {
            kv.Value.HideSelectedStatus();
        }
    }

    private void ShowMainUI()
    {
        if (_groupType == PeakednessBattleGroupResultDlg.GroupType.BATTLE_GROUP_RESULT)
        {
            var paramDic = new System.Collections.Generic.Dictionary<string, string>();
            paramDic.Add("0", PeakednessBattlePayload.Instance.GetRoundName(_roundType));
            _labelTitle.text = ScriptLocalization.GetWithPara("event_kingdom_conquest_group_result", paramDic,true);
        }
        else
        {
            _labelTitle.text = Utils.XLAT("alliance_warfare_grouping_results_name");
        }
        // The confirm button is visible only in PICK_GROUP mode.
        NGUITools.SetActive(_buttonConfirm.gameObject, _groupType == GroupType.PICK_GROUP);

        // Re-run through OnItemDataChanged whenever item data changes, so the count stays current
        // while the dialog is open.
        _labelPropCount.text = Utils.FormatThousands(PeakednessBattlePayload.Instance.CheerupShopCostItemCurrentCount.ToString());
        BuilderFactory.Instance.HandyBuild(_textureProp,
            PeakednessBattlePayload.Instance.CheerupShopCostItemImagePath, null, true, true, string.Empty);

        _labelResultStatus.text = Utils.XLAT("event_kingdom_conquest_advance_description");
    }

    /// <summary>
    /// itemId is not checked, and any item change redraws the whole main section.
    /// </summary>
    private void OnItemDataChanged(long itemId) 
    {
        ShowMainUI();
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
    }

    private void OnLeftCategoryClicked(object categoryId)
    {
        // The request carries the round's phase, the clicked group number and the player's uid.
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add("phase", PeakednessBattlePayload.Instance.GetPhaseByRoundType(_roundType));
        postData.Add("group_id", (int)categoryId);
        postData.Add("uid", PlayerData.inst.uid);

        MessageHub.inst.GetPortByAction("anniversary2:getPhaseInfo").SendRequest(postData,
            (bool ret, object data) =>
            {
                // Unity's overloaded equality makes a destroyed dialog compare equal to null, so a
                // response that arrives after it is gone is dropped. Only the right list is
                // rebuilt here.
                if (ret && null != this)
                {
                    _groupData = new PeakednessBattleGroupData(data);
                    ShowRightUI();
                }
            }, true);
    }

    public void OnGroupingConfirmClick()
    {
        // Does nothing unless an alliance has been picked and the dialog is in PICK_GROUP mode.
        if (_curPickedGroupAllianceData != null &&
            _groupType == PeakednessBattleGroupResultDlg.GroupType.PICK_GROUP)
        {
            System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
            hashtable.Add("type", _pickType);
            hashtable.Add("alliance_id", _curPickedGroupAllianceData.allianceId);
            // The index is sent only when _replaceIndex is 0 or more.
            if (_replaceIndex >= 0)
                hashtable.Add("index", _replaceIndex);
            
            MessageHub.inst.GetPortByAction("anniversary2:selectSupportAlliance").SendRequest(hashtable,
            (bool ret, object data) =>
            {
                if (ret)
                {
                    if (PeakednessBattlePayload.Instance.OnGroupAllianceDataPicked != null)
                    {
                        // Subscribers receive the picked alliance before BackToPreDlg leaves this
                        // dialog.
                        PeakednessBattlePayload.Instance.OnGroupAllianceDataPicked(_curPickedGroupAllianceData);
                    }
                    UIManager.inst.BackToPreDlg();
                }
            }, true);
        }
    }

    public void OnKingdomSearchClick()
    {
        if (!string.IsNullOrEmpty(_inputField.value))
        {
            // If TryParse fails, worldId stays 0, so an input such as "12a" searches for world 0.
            long worldId = 0;
            long.TryParse(_inputField.value, out worldId);
            PeakednessBattlePayload.Instance.SearchWorldAllianceInfo(_roundType, worldId, 
                (bool ret, object data) =>
                {
                    if (ret && null != this)
                    {
                        _groupData = new PeakednessBattleGroupData(data);
                        ShowRightUI(worldId);
                        // The first alliance whose worldId matches gives the group to highlight
                        // and the success toast, and return skips the not-found toast. A failed
                        // request, a destroyed dialog or no match all fall through to the
                        // not-found toast.
                        if (_groupData != null && _groupData.allianceDataList != null)
                        {
                            for (int i = 0; i < _groupData.allianceDataList.Count; i++)
                            {
                                if (_groupData.allianceDataList[i].worldId == worldId)
                                {
                                    ShowCategoryHighlight(_groupData.allianceDataList[i].currentGroup);
                                    UIManager.inst.toast.Show(Utils.XLAT("toast_search_success"), null, 3f);
                                    return;
                                }
                            }

                        }
                    }
                    UIManager.inst.toast.Show(Utils.XLAT("toast_search_kingdom_not_found"), null, 3f);
                });
        }
    }

    public void OnCheerupShopClick()
    {
        PeakednessBattlePayload.Instance.ShowCheerupShop();
    }

    private void ShowCategoryHighlight(long groupId)
    {
        // A group id that is not a key on the left does nothing. Otherwise every category is reset
        // before this one is set to true.
        if (_leftItemDict.ContainsKey(groupId))
        {
            _leftItemDict[groupId].ResetAllCategory();
            _leftItemDict[groupId].ResetCategory(true);
        }
    }
}
