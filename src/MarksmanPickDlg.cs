/*
 * Dialog for starting or refreshing a lucky-archer round and choosing which reward group to draw
 * from. All data comes from MarksmanPayload.Instance; the dialog rebuilds three lists of pooled
 * renderers from it: the current rewards, the dropdown of selectable groups, and the rare rewards
 * of the chosen group. While open it listens to item, user and per-second events to keep the prop
 * count, expiry countdown and refresh price current, and closing unsubscribes and releases every
 * renderer. Start and refresh first check CanMarksmanOpen and show the unlock popup instead when
 * it is false.
 */
using UI;
using UnityEngine;
using System.Collections.Generic;
using DB;
using I2.Loc;

public class MarksmanPickDlg : Dialog
{
    public UITexture npcTexture;
    public UITexture propsTexture;
    public UILabel propsText;
    public UILabel propsValidTimeText;
    public UILabel refreshNeedGoldText;

    public UIButton paidRefreshButton;
    public UIButton freeRefreshButton;
    public UIScrollView scrollView;
    public UITable table;
    public GameObject itemPrefab;
    public GameObject itemRoot;

    public UIScrollView pickedScrollView;
    public UITable pickedTable;
    public GameObject pickedItemPrefab;
    public UIScrollView groupScrollView;
    public UITable groupTable;
    public MarksmanGroupRenderer topGroupItem;
    public MarksmanGroupRenderer groupItemTemplate;
    public UISprite selectableGroupFrame;
    public UISprite groupItemTemplateArrow;

    /// <summary>
    /// The chosen group; its internalId is sent as group_id on refresh. Null until
    /// UpdateSelectableGroup picks the first selectable group.
    /// </summary>
    private LuckyArcherGroupInfo _lastPickedGroupInfo = null;
    /// <summary>
    /// Dropdown open state: toggled by the header click, reset to false by a group click and on
    /// close.
    /// </summary>
    private bool _selectableGroupClicked = false;

    private string _propsImagePath = null;
    /// <summary>
    /// Captured in OnOpen before UpdateRefreshUI may turn the text red, so the normal color can be
    /// restored.
    /// </summary>
    private Color _refreshButtonTextOriginColor;

    /// <summary>
    /// Reused each time the expiry text is built, cleared before each fill.
    /// </summary>
    private Dictionary<string, string> _propsValidTimeParam = new Dictionary<string, string>();
    /// <summary>
    /// Each dictionary maps a list index to its renderer so the matching Clear method can
    /// deactivate and release them.
    /// </summary>
    private Dictionary<int, MarksmanRewardItemRenderer> _itemDict = new Dictionary<int, MarksmanRewardItemRenderer>();
    private Dictionary<int, MarksmanRewardItemRenderer> _itemPickedDict = new Dictionary<int, MarksmanRewardItemRenderer>();
    private Dictionary<int, MarksmanGroupRenderer> _itemGroupDict = new Dictionary<int, MarksmanGroupRenderer>();
    /// <summary>
    /// One pool serves all three lists; every create call first runs Initialize with that list's
    /// prototype and parent before AddChild.
    /// </summary>
    private GameObjectPool _itemPool = new GameObjectPool();

    /// <summary>
    /// The text color must be read before UpdateRefreshUI runs; OnSecondEvent(0) draws the prop row
    /// once before the first tick, and UpdateLeftUI picks the default group and its rare rewards.
    /// </summary>
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _refreshButtonTextOriginColor = refreshNeedGoldText.color;
        this.CheckPaidUser();
        this.AddEventHandler();
        this.OnSecondEvent(0);
        this.UpdateNpcUI();
        this.UpdatePropsUI();
        this.UpdateRefreshUI();
        this.UpdateUI();
        this.UpdateLeftUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        this.RemoveEventHandler();
        this.ClearData();
        this.ClearGroupData();
        this.ClearGroupRewardData();
        _lastPickedGroupInfo = null;
        _selectableGroupClicked = false;
    }

    public void OnPropsButtonClicked()
    {
        OperationTrace.TraceClickGetMoreButton(name);
        Utils.ShowIAPStore(null);
    }

    public void OnHelpButtonClicked()
    {
        MarksmanPayload.Instance.ShowMarksmanHelp();
    }

    /// <summary>
    /// On success ShowFirstMarksmanScene refetches data and opens the pick or play dialog.
    /// </summary>
    public void OnStartButtonClicked()
    {
        if(!CheckPaidUser())
        {
            return ;
        }
        MarksmanPayload.Instance.StartMarksman((ret, data) =>
        {
            if (ret)
            {
                MarksmanPayload.Instance.ShowFirstMarksmanScene();
            }
        });
    }

    /// <summary>
    /// Sends 0 when no group is chosen, which the payload leaves out of the request.
    /// </summary>
    public void OnRefreshButtonClicked()
    {
        if (!CheckPaidUser())
        {
            return ;
        }
        var groupId = _lastPickedGroupInfo != null ? _lastPickedGroupInfo.internalId : 0;
        MarksmanPayload.Instance.RefreshMarksmanRewards(groupId, false, (ret, data) =>
        {
            if (ret)
            {
                // Redraws the price and the reward list after the payload has decoded the new
                // rewards.
                this.UpdateRefreshUI();
                this.UpdateUI();
            }
        });
    }

    public void OnSelectableGroupClicked()
    {
        _selectableGroupClicked = !_selectableGroupClicked;
        if (_selectableGroupClicked)
        {
            this.OnSelectableGroupExpanded();
        }
        else
        {
            this.OnSelectableGroupCollapsed();
        }
    }

    /// <summary>
    /// Returns the unlock flag and, as a side effect, shows the unlock popup when locked; OnOpen
    /// calls it so a locked player sees the popup on opening.
    /// </summary>
    private bool CheckPaidUser()
    {
        if (!MarksmanPayload.Instance.TempMarksmanData.CanMarksmanOpen)
        {
            MarksmanPayload.Instance.ShowUnlockMarksmanScene();
        }
        return MarksmanPayload.Instance.TempMarksmanData.CanMarksmanOpen;
    }
    /// <summary>
    /// Rebuilds the reward list from scratch from RewardDataList, clearing old renderers first.
    /// </summary>
    private void UpdateUI()
    {
        this.ClearData();
        var dataList = MarksmanPayload.Instance.TempMarksmanData.RewardDataList;
        if (dataList != null)
        {
            for (int i = 0, count = dataList.Count; i < count; ++i)
            {
                var item = this.CreateItemRenderer(dataList[i], MarksmanData.RewardType.PICK, this.itemPrefab, this.itemRoot);
                _itemDict.Add(i, item);
            }
        }
        this.Reposition();
    }

    /// <summary>
    /// The price turns red when the player's gold is below it; exactly one of the paid and free
    /// refresh buttons is active at a time.
    /// </summary>
    private void UpdateRefreshUI()
    {
        refreshNeedGoldText.text = Utils.FormatThousands(MarksmanPayload.Instance.RefreshNeedGold.ToString());
        if(PlayerData.inst.userData.currency.gold < MarksmanPayload.Instance.RefreshNeedGold)
        {
            refreshNeedGoldText.color = Color.red;
        }
        else
        {
            refreshNeedGoldText.color = _refreshButtonTextOriginColor;
        }
        NGUITools.SetActive(paidRefreshButton.gameObject, !MarksmanPayload.Instance.IsRefreshFree);
        NGUITools.SetActive(freeRefreshButton.gameObject, MarksmanPayload.Instance.IsRefreshFree);
    }

    private void UpdateNpcUI()
    {
        Utils.SetPortrait(npcTexture, "Texture/STATIC_TEXTURE/tutorial_npc_05");
    }

    /// <summary>
    /// The countdown is PropsValidTime minus server time, formatted; its row is hidden when
    /// PropsValidTime is zero or below. The texture reloads only when the image path changed.
    /// </summary>
    private void UpdatePropsUI()
    {
        propsText.text = Utils.FormatThousands(MarksmanPayload.Instance.TempMarksmanData.PropsCount.ToString());
        _propsValidTimeParam.Clear();
        _propsValidTimeParam.Add("0", Utils.FormatTime(MarksmanPayload.Instance.TempMarksmanData.PropsValidTime - NetServerTime.inst.ServerTimestamp, true, false, true));
        propsValidTimeText.text = ScriptLocalization.GetWithPara("tavern_lucky_archer_expires_num", _propsValidTimeParam);
        NGUITools.SetActive(propsValidTimeText.transform.parent.gameObject, MarksmanPayload.Instance.TempMarksmanData.PropsValidTime > 0);
        if (_propsImagePath != MarksmanPayload.Instance.TempMarksmanData.PropsImagePath)
        {
            _propsImagePath = MarksmanPayload.Instance.TempMarksmanData.PropsImagePath;
            MarksmanPayload.Instance.FeedMarksmanTexture(propsTexture, _propsImagePath);
        }
    }

    private void ClearData()
    {
        foreach (var kvp in _itemDict)
        {
            var go = kvp.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    /// <summary>
    /// Forces the table to lay out now, then resets the scroll view so the list starts at its top.
    /// </summary>
    private void Reposition()
    {
        this.table.repositionNow = true;
        this.table.Reposition();
        this.scrollView.ResetPosition();
    }

    /// <summary>
    /// The pool is re-pointed at the given prototype and parent each call, since the same pool
    /// builds items for different lists.
    /// </summary>
    private MarksmanRewardItemRenderer CreateItemRenderer(MarksmanData.RewardData rewardData, MarksmanData.RewardType rewardType, GameObject prototype, GameObject parentNode)
    {
        _itemPool.Initialize(prototype, parentNode);
        var go = _itemPool.AddChild(parentNode);
        go.SetActive(true);
        MarksmanRewardItemRenderer item = go.GetComponent<MarksmanRewardItemRenderer>();
        item.SetData(rewardData, rewardType);
        return item;
    }

    /// <summary>
    /// Only a change to the prop item itself redraws the prop row.
    /// </summary>
    private void OnItemDataUpdated(long itemId)
    {
        if (itemId == MarksmanPayload.Instance.TempMarksmanData.PropsId)
        {
            this.UpdatePropsUI();
        }
    }

    /// <summary>
    /// Only the current player's data updates redraw the refresh price and buttons.
    /// </summary>
    private void OnUserDataUpdated(long uid)
    {
        if (uid == PlayerData.inst.uid)
        {
            this.UpdateRefreshUI();
        }
    }

    /// <summary>
    /// Runs every second while open so the expiry countdown ticks.
    /// </summary>
    private void OnSecondEvent(int time)
    {
        this.UpdatePropsUI();
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_Item.onDataUpdated += OnItemDataUpdated;
        DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdated;
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    /// <summary>
    /// Oscillator.Instance is only touched when IsAvailable is true.
    /// </summary>
    private void RemoveEventHandler()
    {
        DBManager.inst.DB_Item.onDataUpdated -= OnItemDataUpdated;
        DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdated;
        if(Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }
    }

    /// <summary>
    /// Unhooks the click handler before releasing each entry, so a reused pooled object does not
    /// call OnGroupNormalClick twice.
    /// </summary>
    private void ClearGroupData()
    {
        foreach (var kvp in _itemGroupDict)
        {
            kvp.Value.OnGroupNormalClick -= OnGroupNormalClick;
            var go = kvp.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemGroupDict.Clear();
        _itemPool.Clear();
    }

    private void RepositionGroup()
    {
        this.groupTable.repositionNow = true;
        this.groupTable.Reposition();
        this.groupScrollView.ResetPosition();
    }

    /// <summary>
    /// Arrows are hidden on list entries; only the top item shows one while expanded.
    /// </summary>
    private MarksmanGroupRenderer GenerateSlot(LuckyArcherGroupInfo groupInfo)
    {
        _itemPool.Initialize(groupItemTemplate.gameObject, groupTable.gameObject);
        var go = _itemPool.AddChild(groupTable.gameObject);
        go.SetActive(true);
        MarksmanGroupRenderer item = go.GetComponent<MarksmanGroupRenderer>();
        item.SetData(groupInfo);
        item.ShowArrow(false);
        item.OnGroupNormalClick += OnGroupNormalClick;
        return item;
    }

    /// <summary>
    /// Replaces the selection only when a different group was already chosen, updating the top item
    /// and the rare rewards; either way the dropdown collapses and its entries are released.
    /// </summary>
    private void OnGroupNormalClick(LuckyArcherGroupInfo groupInfo)
    {
        _selectableGroupClicked = false;
        if (groupInfo != null && _lastPickedGroupInfo != null && groupInfo.internalId != _lastPickedGroupInfo.internalId)
        {
            _lastPickedGroupInfo = groupInfo;
            topGroupItem.SetData(groupInfo);
            UpdateGroupTop(true);
            this.UpdateGroupReward(groupInfo);
        }
        ClearGroupData();
        this.UpdateGroupTopArrow(false);
    } 
    /// <summary>
    /// Rebuilds the group list; if a group was chosen, the top item and rewards are refreshed from
    /// the matching entry, otherwise the first entry becomes the choice. The top item shows only
    /// when at least one group exists.
    /// </summary>
    private void UpdateSelectableGroup()
    {
        this.ClearGroupData();
        var dataList = MarksmanPayload.Instance.GetSelectableGroupInfo();
        if (dataList != null)
        {
            for (int i = 0, count = dataList.Count; i < count; ++i)
            {
                var item = this.GenerateSlot(dataList[i]);
                _itemGroupDict.Add(i, item);
            }
        }
        if (_lastPickedGroupInfo != null)
        {
            foreach (var kvp in _itemGroupDict)
            {
                if (kvp.Value.GroupInfo.internalId == _lastPickedGroupInfo.internalId)
                {
                    topGroupItem.SetData(kvp.Value.GroupInfo);
                    this.UpdateGroupReward(kvp.Value.GroupInfo);
                }
            }
        }
        else if (_itemGroupDict.ContainsKey(0))
        {
            topGroupItem.SetData(_itemGroupDict[0].GroupInfo);
            this.UpdateGroupReward(_itemGroupDict[0].GroupInfo);
            _lastPickedGroupInfo = _itemGroupDict[0].GroupInfo;
        }
        UpdateGroupTop(_itemGroupDict.Count > 0);
        this.UpdateGroupTopArrow(false);
        this.RepositionGroup();
    }

    private void ClearGroupRewardData()
    {
        foreach (var kvp in _itemPickedDict)
        {
            var go = kvp.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemPickedDict.Clear();
        _itemPool.Clear();
    }

    private void RepositionGroupReward()
    {
        this.pickedTable.repositionNow = true;
        this.pickedTable.Reposition();
        this.pickedScrollView.ResetPosition();
    }

    /// <summary>
    /// Shows the chosen group's rare rewards; ids are parsed from strings and zero, negative or
    /// unparsable ones are skipped, while dictionary keys keep the original index.
    /// </summary>
    private void UpdateGroupReward(LuckyArcherGroupInfo groupInfo)
    {
        ClearGroupRewardData();
        var allRewards = ConfigManager.inst.DB_LuckyArcherRewards.GetLuckyArcherRewardsInfoList();
        if (allRewards != null)
        {
            List<LuckyArcherRewardsInfo> dataList = allRewards.FindAll(x => { return x.groupId == groupInfo.internalId && x.IsRare; });
            if (dataList != null)
            {
                for (int i = 0, count = dataList.Count; i < count; ++i)
                {
                    long outResult = 0;
                    long.TryParse(dataList[i].id, out outResult);
                    if (outResult > 0)
                    {
                        var rewardData = new MarksmanData.RewardData(outResult, 0, 0);
                        var item = CreateItemRenderer(rewardData, MarksmanData.RewardType.PICK, pickedItemPrefab, pickedTable.gameObject);
                        _itemPickedDict.Add(i, item);
                    }
                }
            }
        }
        RepositionGroupReward();
    }

    /// <summary>
    /// Builds the group list only to choose the default group and fill the top item and rewards,
    /// then releases the entries so the dropdown starts collapsed.
    /// </summary>
    private void UpdateLeftUI()
    {
        UpdateSelectableGroup();
        ClearGroupData();
    }

    private void UpdateGroupTop(bool show)
    {
        NGUITools.SetActive(topGroupItem.gameObject, show);
    }

    /// <summary>
    /// Frame height is (groups + 1) times the top item's height plus 30: four groups at 80 units
    /// give 430. The collider is resized to the frame, and its center offsets the frame's local y
    /// and adds 120.
    /// </summary>
    private void UpdateGroupTopArrow(bool show)
    {
        NGUITools.SetActive(selectableGroupFrame.gameObject, show);
        if (show)
        {
            topGroupItem.ShowArrow(true);
            groupItemTemplateArrow.transform.localRotation = Quaternion.Euler(0f,0f,-90f);
            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(topGroupItem.transform);
            selectableGroupFrame.height = (int)((_itemGroupDict.Count + 1) * bounds.size.y) + 30;
            var collider = selectableGroupFrame.transform.GetComponent<BoxCollider>();
            collider.size = new Vector3(selectableGroupFrame.localSize.x, selectableGroupFrame.localSize.y, 0);
            collider.center = new Vector3(0, -selectableGroupFrame.transform.localPosition.y + 120, 0);
        }
        else
        {
            groupItemTemplateArrow.transform.localRotation = Quaternion.Euler(0f,0f,0f);
        }
    }

    /// <summary>
    /// Marks the list entry whose internalId matches the top item's group.
    /// </summary>
    private void UpdatePickedGroup()
    {
        if (topGroupItem != null && topGroupItem.GroupInfo != null)
        {
            foreach (var kvp in _itemGroupDict)
            {
                if (kvp.Value.GroupInfo.internalId == topGroupItem.GroupInfo.internalId)
                {
                    kvp.Value.ShowPickedStatus(true);
                }
            }
        }
    }

    /// <summary>
    /// The list is rebuilt before sizing the frame, because the height uses the new entry count,
    /// and before marking the picked entry.
    /// </summary>
    private void OnSelectableGroupExpanded()
    {
        this.UpdateSelectableGroup();
        this.UpdateGroupTopArrow(true);
        this.UpdatePickedGroup();
    }

    private void OnSelectableGroupCollapsed()
    {
        this.ClearGroupData();
        this.UpdateGroupTopArrow(false);
    }
}
