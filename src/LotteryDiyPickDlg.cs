/*
 * Dialog in which the player picks exactly nine rewards before a lottery round. Tab i lists the
 * rewards of rank i+1 from LotteryRewards on the right panel, and the left panel shows nine slots
 * filled in pick order. Tapping a right item toggles it in _pickedRewardDataList, subject to the
 * shown rank's LimitCount. After each change the slots and highlights are refreshed, and the
 * dialog may jump to the next tab once the current rank is full. Confirm sends the picked ids to
 * the server, stores the picks in the payload's Rewards and opens the play dialog. Item renderers
 * come from two pools and are unsubscribed and released on every rebuild and on close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class LotteryDiyPickDlg : UI.Dialog
{
    public UIToggle[] tabCategories;
    public UILabel panelTitle;
    public GameObject freeBadgeNode;
    public UITexture panelBkgFrame;
    public UITexture currentPropsTexture;
    public UILabel currentPropsCountText;
    public GameObject itemTipsNode;
    public UILabel itemName;
    public UILabel itemDetail;
    public UILabel pickRankHint;
    public Animation pickRankHintAnim;
    public UIScrollView leftScrollView;
    public UITable leftTable;
    public GameObject leftItemPrefab;
    public GameObject leftItemRoot;
    public UIScrollView rightScrollView;
    public UITable rightTable;
    public GameObject rightItemPrefab;
    public GameObject rightItemRoot;
    
    /// <summary>
    /// Number of left slots. It is also the cap on picks and the exact count required to confirm.
    /// </summary>
    private const int PICKED_TOTAL_REWARD = 9;
    /// <summary>
    /// The label's original color, captured in OnOpen so that ResetHintColor can restore it after
    /// the red flash.
    /// </summary>
    private Color pickHintTextColor;
    private Parameter param;
    
    /// <summary>
    /// Left renderers are keyed by slot index 0 to 8. Right renderers are keyed by position in the
    /// shown rank's reward list.
    /// </summary>
    private Dictionary<int, LotteryDiyItemRenderer> _leftItemDict = new Dictionary<int, LotteryDiyItemRenderer>();
    private Dictionary<int, LotteryDiyItemRenderer> _rightItemDict = new Dictionary<int, LotteryDiyItemRenderer>();
    
    private GameObjectPool _leftItemPool = new GameObjectPool();
    private GameObjectPool _rightItemPool = new GameObjectPool();
    
    /// <summary>
    /// Starts at -1, so a toggle update that reports tab 0 counts as a change and runs the refresh.
    /// </summary>
    private int _curPickedTab = -1;
    /// <summary>
    /// Kept in pick order. That order decides which left slot shows each pick and the order of the
    /// ids sent to the server.
    /// </summary>
    private List<LotteryDiyBaseData.RewardData> _pickedRewardDataList = new List<LotteryDiyBaseData.RewardData>();
    
    public class Parameter : Dialog.DialogParameter
    {
        public List<LotteryDiyBaseData.RewardData> preSelectedRewards;
    }
    
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        param = orgParam as Parameter;
        //init tab default selected item
        tabCategories[0].value = true;
        pickHintTextColor = pickRankHint.color;
        
        // The pools must be set up before any Show call below creates renderers.
        _leftItemPool.Initialize(leftItemPrefab, leftItemRoot);
        _rightItemPool.Initialize(rightItemPrefab, rightItemRoot);
        
        AddEventHandler();
        
        ShowMainContent();
        ShowProps();
        ShowLotteryLeftContent();
        // The right list for tab 0 is built before preselections are applied, so
        // UpdateLotteryRewardStatus can highlight them.
        ShowLotteryRightContent(0);
        if (param.preSelectedRewards != null && param.preSelectedRewards.Count > 0)
        {
            // Preselected rewards are replayed one by one through OnItemSinglePressed. They
            // therefore pass the same limit checks and tab skipping as taps.
            ApplyPreSelectedRewards();
        }
    }
    
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
    }
    
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }
    
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // Hides tips and unsubscribes before the renderers are pooled. Clearing the picks makes a
        // reopened dialog start empty.
        HideTips();
        RemoveEventHandler();
        ClearData(LotteryDiyPayload.LotteryArea.LEFT);
        ClearData(LotteryDiyPayload.LotteryArea.RIGHT);
        ClearCachedData();
    }
    
    #region Button State
    
    public void OnPickConfirmBtnPressed()
    {
        // Fewer than nine picks does not confirm. The dialog may jump to the next tab instead and
        // flash the hint. The pick cap prevents more than nine.
        if (_pickedRewardDataList.Count != PICKED_TOTAL_REWARD)
        {
            CheckTabPageSkip();
            ShowPickTips();
            return;
        }

        string title = Utils.XLAT("event_lucky_draw_confirm_prize_title");
        string description = Utils.XLAT("event_lucky_draw_confirm_prize_description");
        string okBtnText = ScriptLocalization.Get("id_uppercase_confirm");
        string cancelBtnText = ScriptLocalization.Get("id_uppercase_cancel");
        
        UIManager.inst.ShowConfirmationBox(title, description, okBtnText, cancelBtnText, ChooseConfirmationBox.ButtonState.Shown, delegate ()
        {
            // Ids are collected in pick order and sent as an array with the player uid.
            ArrayList idArray = new ArrayList();
            for (int i = 0; i < _pickedRewardDataList.Count; i++)
            {
                idArray.Add(_pickedRewardDataList[i].id);
            }

            var data = new Hashtable();
            data.Add("uid", PlayerData.inst.uid);
            data.Add("selected", idArray.ToArray());
            RequestManager.inst.SendRequest("casino:saveLottery", data, delegate (bool ret, object orgData)
            {
                if (ret)
                {
                    // On success, Rewards is replaced with the picks and the reply is decoded into
                    // the lottery data before the play dialog opens. On failure nothing changes
                    // and this dialog stays open.
                    LotteryDiyPayload.Instance.Rewards.Clear();
                    LotteryDiyPayload.Instance.Rewards.AddRange(_pickedRewardDataList);
                    LotteryDiyPayload.Instance.LotteryData.Decode(orgData as Hashtable);
                    UIManager.inst.OpenDlg("LotteryDiy/LotteryDiyPlayDlg", null, true, true, true);
                }
            }, true);
        }, null);
    }
    
    public void OnFreeRewardBtnPressed()
    {
        // Request the latest data
        LotteryDiyPayload.Instance.RequestServerData(delegate(bool ret, object data)
        {
            if (ret)
            {
                // ShowMainContent is passed as the callback so the title and free badge refresh
                // after a free claim.
                UIManager.inst.OpenPopup("LotteryDiy/LotteryDiyFreeRewardPopup", new LotteryDiyFreeRewardPopup.Parameter {freeClaimedHandler = ShowMainContent});
            }
        });
    }
    
    public void OnTabToggleUpdate()
    {
        int curIndex = GetPickedTabIndex();
        // Ignores both an unchanged tab and -1, which GetPickedTabIndex returns while no toggle is
        // on.
        if (curIndex != _curPickedTab && curIndex >= 0)
        {
            _curPickedTab = curIndex;
            ShowLotteryRightContent(_curPickedTab);
            ShowLotteryRankInfo(_curPickedTab);
        }
    }
    
    #endregion
    
    private void ShowPickTips()
    {
        StopCoroutine(ResetHintColor(0));
        // The hint turns red. With an animation, the color is restored after the clip's length.
        // Without one, the hint stays red.
        pickRankHint.color = Color.red;
        if (pickRankHintAnim != null)
        {
            pickRankHintAnim.Play();
            StartCoroutine(ResetHintColor(pickRankHintAnim.clip.length));
        }
    }
    
    private IEnumerator ResetHintColor(float delay)
    {
        yield return new WaitForSeconds(delay);
        pickRankHint.color = pickHintTextColor;
    }

    #region UI Show

    private void ShowMainContent()
    {
        // Also used as the free-claim callback, so it must be safe to call repeatedly.
        panelTitle.text = Utils.XLAT(LotteryDiyPayload.Instance.LotteryData.Title);
        BuilderFactory.Instance.HandyBuild(panelBkgFrame, "Texture/STATIC_TEXTURE/bg_diy_lottery", null, false, true, string.Empty);
        NGUITools.SetActive(freeBadgeNode, LotteryDiyPayload.Instance.LotteryData.HasFreeReward);
    }
    
    private void ShowProps()
    {
        // Fills the count immediately through the same handler that DB_Item.onDataChanged later
        // calls.
        OnItemDataChanged(LotteryDiyPayload.Instance.LotteryData.SpendItem);
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(LotteryDiyPayload.Instance.LotteryData.SpendItem);
        if (item != null)
        {
            BuilderFactory.Instance.HandyBuild(currentPropsTexture, item.ImagePath, null, true, false, string.Empty);
        }
    }
    
    private void OnItemDataChanged(long itemId)
    {
        // Reacts only to the spend item. Changes to other items are ignored.
        if (itemId == LotteryDiyPayload.Instance.LotteryData.SpendItem)
        {
            currentPropsCountText.text = Utils.FormatThousands(LotteryDiyPayload.Instance.LotteryData.SpendItemCount.ToString());
        }
    }
    
    private int GetPickedTabIndex()
    {
        // The first toggle that is on wins.
        for (int i = 0; i < tabCategories.Length; i++)
        {
            if (tabCategories[i].value)
            {
                return i;
            }
        }
        return -1;
    }
    
    private void ShowLotteryRankInfo(int curTab)
    {
        //Decide reward rank
        Dictionary<int, LotteryDiyBaseData.LotteryDiyReward> rewardDict = LotteryDiyPayload.Instance.LotteryData.LotteryRewards;
        Dictionary<string, string> paramaterMap = new Dictionary<string, string>();
        if (rewardDict != null)
        {
            // Tab i maps to rank key i+1. For example, tab 0 with LimitCount 2 and 5 rewards
            // passes "1", "2", "5". If the rank is missing, the label is left unchanged.
            if (rewardDict.ContainsKey(curTab + 1))
            {
                int totalCount = rewardDict[curTab + 1].RewardData.Count;
                long limitCount = rewardDict[curTab + 1].LimitCount;
                paramaterMap.Add("0", (curTab + 1).ToString());
                paramaterMap.Add("1", limitCount.ToString());
                paramaterMap.Add("2", totalCount.ToString());
                pickRankHint.text = ScriptLocalization.GetWithPara("event_lucky_draw_choose_prize_conditions", paramaterMap);
            }
        }
    }
    
    //Show the left content of lottery
    private void ShowLotteryLeftContent()
    {
        ClearData(LotteryDiyPayload.LotteryArea.LEFT);
        // Creates nine empty slots with null data. They are filled later by
        // UpdateLeftPickedContent.
        for (int i = 0; i < PICKED_TOTAL_REWARD; i++)
        {
            LotteryDiyItemRenderer diyItem = CreateItemRenderer(null, LotteryDiyPayload.LotteryArea.LEFT);
            _leftItemDict.Add(i, diyItem);
        }
        
        Reposition(LotteryDiyPayload.LotteryArea.LEFT);
    }
    
    //Show the right content of lottery
    private void ShowLotteryRightContent(int curTab)
    {
        // The old renderers are released first. If rank curTab+1 is missing, the right panel stays
        // empty.
        ClearData(LotteryDiyPayload.LotteryArea.RIGHT);
        Dictionary<int, LotteryDiyBaseData.LotteryDiyReward> rewardDict = LotteryDiyPayload.Instance.LotteryData.LotteryRewards;
        if (rewardDict != null)
        {
            if (rewardDict.ContainsKey(curTab + 1))
            {
                for (int i = 0, count = rewardDict[curTab + 1].RewardData.Count; i < count; i++)
                {
                    LotteryDiyItemRenderer diyItem = CreateItemRenderer(
                        rewardDict[curTab + 1].RewardData[i], 
                        LotteryDiyPayload.LotteryArea.RIGHT);
                    
                    _rightItemDict.Add(i, diyItem);
                }
            }
        }
        
        UpdateLotteryRewardStatus();
        Reposition(LotteryDiyPayload.LotteryArea.RIGHT);
    }
    
    private void UpdateLotteryRewardStatus()
    {
        if (_rightItemDict != null)
        {
            foreach (LotteryDiyItemRenderer diyItem in _rightItemDict.Values)
            {
                // Each item is reset and then highlighted if its id matches any pick. Matching by
                // id lets preselected rewards from the payload match this tab's entries.
                diyItem.UpdateLotteryItemStatus(false);
                if (diyItem.RewardData != null)
                {
                    for (int i = 0; i < _pickedRewardDataList.Count; i++)
                    {
                        if (diyItem.RewardData.id == _pickedRewardDataList[i].id)
                        {
                            diyItem.UpdateLotteryItemStatus(true);
                        }
                    }
                }
            }
        }
    }
    
    private void UpdateLeftPickedContent()
    {
        int index = 0;
        // Slots 0 to n-1 take the picks in order and the rest are emptied. For example, 4 picks
        // fill slots 0 to 3 and clear 4 to 8. A removed pick makes later ones shift down a slot.
        for (index = 0; index < _pickedRewardDataList.Count; index++)
        {
            if (_leftItemDict.ContainsKey(index))
            {
                _leftItemDict[index].SetData(_pickedRewardDataList[index], LotteryDiyPayload.LotteryArea.LEFT);
            }
        }
        
        int count = PICKED_TOTAL_REWARD - index;
        if (count > 0)
        {
            for (int i = index; i < PICKED_TOTAL_REWARD; i++)
            {
                if (_leftItemDict.ContainsKey(i))
                {
                    _leftItemDict[i].SetData(null, LotteryDiyPayload.LotteryArea.LEFT);
                }
            }
        }
    }
    
    //Each item single pressed
    private void OnItemSinglePressed(LotteryDiyBaseData.RewardData rewardData)
    {
        if (rewardData == null)
            return;
        
        HideTips();
        // Once the shown rank reaches its limit, only deselecting is allowed. A new pick flashes
        // the hint instead. The limit checked is always that of the currently shown tab.
        if (!CheckCurTabSelectable() && !IsPickedRewardDataExist(rewardData))
        {
            ShowPickTips();
            return;
        }

        if (IsPickedRewardDataExist(rewardData))
        {
            // Picking a reward that is already picked removes it, together with every entry
            // sharing its id. Otherwise it is added while under nine.
            _pickedRewardDataList.RemoveAll(x => x.id == rewardData.id);
        }
        else
        {
            if (_pickedRewardDataList.Count < PICKED_TOTAL_REWARD)
            {
                _pickedRewardDataList.Add(rewardData);
            }
        }

        UpdateLeftPickedContent();
        UpdateLotteryRewardStatus();
        // After every change the dialog may move on to another tab.
        CheckTabPageSkip();
    }
    
    #endregion
    
    //Apply the pre selected data
    private void ApplyPreSelectedRewards()
    {
        if (param.preSelectedRewards != null)
        {
            for (int i = 0; i < param.preSelectedRewards.Count; i++)
            {
                OnItemSinglePressed(param.preSelectedRewards[i]);
            }
        }
    }
    
    //Judge whether the Current Tab is selectable
    private bool CheckCurTabSelectable()
    {
        int tabSelectedCount = 0;
        
        Dictionary<int, LotteryDiyBaseData.LotteryDiyReward> rewardDict = LotteryDiyPayload.Instance.LotteryData.LotteryRewards;
        if (rewardDict != null)
        {
            // Counts the picks that belong to the shown rank, key _curPickedTab+1. A missing rank
            // always counts as selectable.
            if (rewardDict.ContainsKey(_curPickedTab + 1))
            {
                List<LotteryDiyBaseData.RewardData> curRewardList = rewardDict[_curPickedTab + 1].RewardData;
                for (int i = 0; i < curRewardList.Count; i++)
                {
                    for (int j = 0; j < _pickedRewardDataList.Count; j++)
                    {
                        if (curRewardList[i].id == _pickedRewardDataList[j].id)
                        {
                            tabSelectedCount++;
                        }
                    }
                }
                
                // The rank is full when its count of picks reaches LimitCount.
                if (tabSelectedCount >= rewardDict[_curPickedTab + 1].LimitCount)
                {
                    return false;
                }
            }
        }

        return true;
    }
    
    //Check the tab item select count and skip to next tab
    private void CheckTabPageSkip(int checkTab = -1)
    {
        // Nothing to skip once all nine are picked.
        if (_pickedRewardDataList.Count == PICKED_TOTAL_REWARD)
            return;
        
        int tabSelectedCount = 0;
        // Fullness is always measured on _curPickedTab's rank. checkTab only sets the tab from
        // which the next jump starts.
        int curCheckIndex = checkTab >= 0 ? checkTab : _curPickedTab;
        
        Dictionary<int, LotteryDiyBaseData.LotteryDiyReward> rewardDict = LotteryDiyPayload.Instance.LotteryData.LotteryRewards;
        if (rewardDict != null)
        {
            if (rewardDict.ContainsKey(_curPickedTab + 1))
            {
                List<LotteryDiyBaseData.RewardData> curRewardList = rewardDict[_curPickedTab + 1].RewardData;
                for (int i = 0; i < curRewardList.Count; i++)
                {
                    for (int j = 0; j < _pickedRewardDataList.Count; j++)
                    {
                        if (curRewardList[i].id == _pickedRewardDataList[j].id)
                        {
                            tabSelectedCount++;
                        }
                    }
                }

                curCheckIndex += 1;
                // The next tab wraps around. With three ranks, index 2 becomes 3, which equals
                // Count, so it wraps to 0.
                if (curCheckIndex == rewardDict.Count)
                {
                    curCheckIndex = 0;
                }
                
                if (tabSelectedCount >= rewardDict[_curPickedTab + 1].LimitCount
                    && curCheckIndex < rewardDict.Count)
                {
                    // Turns on the next toggle, rebuilds the right list for it, and repeats the
                    // check starting from that index.
                    tabCategories[curCheckIndex].value = true;
                    ShowLotteryRightContent(curCheckIndex);
                    CheckTabPageSkip(curCheckIndex);
                }
            }
        }
    }
    
    //Judge whether the rewardData is exist in rewards
    private bool IsPickedRewardDataExist(LotteryDiyBaseData.RewardData rewardData)
    {
        // Matching is by id, not by reference.
        LotteryDiyBaseData.RewardData existReward = _pickedRewardDataList.Find(x => x.id == rewardData.id);
        return existReward != null;
    }
    
    #region Item Tips
    
    //Show item tips information
    private void OnItemTipsDisplay(LotteryDiyBaseData.RewardData rewardData, 
        LotteryDiyPayload.LotteryArea lotteryArea, Vector3 itemPosition)
    {
        // An empty left slot has null data and shows no tip.
        if (rewardData == null)
            return;
        
        // Stopping and restarting the named coroutine makes repeated taps restart the 3.5-second
        // hide timer. For an unknown item the node is moved but not activated.
        StopCoroutine("HideItemTips");
        UpdateItemTipsPosition(lotteryArea, itemPosition);
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(rewardData.itemId);
        if (item != null)
        {
            itemName.text = item.LocName;
            itemDetail.text = item.LocDescription;
            NGUITools.SetActive(itemTipsNode, true);
        }
        StartCoroutine("HideItemTips");
    }
    
    private void UpdateItemTipsPosition(LotteryDiyPayload.LotteryArea lotteryArea, Vector3 itemPosition)
    {
        float offsetX = 0f;
        float offsetY = 0f;
        // Right-panel tips sit 80 left and 200 up from the item. Left-panel tips sit 700 left and
        // 400 up.
        if (lotteryArea == LotteryDiyPayload.LotteryArea.RIGHT)
        {
            offsetX = -80;
            offsetY = 200;
        }
        else
        {
            offsetX = -700;
            offsetY = 400;
        }
        
        itemTipsNode.transform.localPosition = new Vector3(itemPosition.x + offsetX, itemPosition.y + offsetY, itemPosition.z);
    }
    
    private IEnumerator HideItemTips()
    {
        yield return new WaitForSeconds(3.5f);
        NGUITools.SetActive(itemTipsNode, false);
    }
    
    private void HideTips()
    {
        NGUITools.SetActive(itemTipsNode, false);
    }
    
    #endregion
    
    #region Object Pool Operation

    private void ClearData(LotteryDiyPayload.LotteryArea lotteryArea)
    {
        Dictionary<int, LotteryDiyItemRenderer> diyDict = null;
        GameObjectPool itemPool = null;
        if (lotteryArea == LotteryDiyPayload.LotteryArea.RIGHT)
        {
            diyDict = _rightItemDict;
            itemPool = _rightItemPool;
        }    
        else
        {
            diyDict = _leftItemDict;
            itemPool = _leftItemPool;
        }
        
        foreach (KeyValuePair<int, LotteryDiyItemRenderer> itemKvp in diyDict)
        {
            // Handlers are removed before pooling because CreateItemRenderer adds them again on
            // every reuse. Without this step a recycled renderer would call this dialog more than
            // once.
            itemKvp.Value.onItemTipsDisplay -= OnItemTipsDisplay;
            itemKvp.Value.onItemSinglePressed -= OnItemSinglePressed;
            GameObject itemObject = itemKvp.Value.gameObject;
            itemObject.SetActive(false);
            itemPool.Release(itemObject);
        }
        
        diyDict.Clear();
        itemPool.Clear();
    }
    
    private void ClearCachedData()
    {
        if (_pickedRewardDataList != null)
        {
            _pickedRewardDataList.Clear();
        }
    }
    
    private void Reposition(LotteryDiyPayload.LotteryArea lotteryArea)
    {
        UITable table = null;
        UIScrollView scrollView = null;
        if (lotteryArea == LotteryDiyPayload.LotteryArea.RIGHT)
        {
            table = rightTable;
            scrollView = rightScrollView;
        }
        else
        {
            table = leftTable;
            scrollView = leftScrollView;
        }
        // Forces an immediate layout and resets the scroll. Turning the scroll view off and on
        // re-runs its enable handling so the new content is picked up.
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }
    
    private LotteryDiyItemRenderer CreateItemRenderer(LotteryDiyBaseData.RewardData rewardData, LotteryDiyPayload.LotteryArea lotteryArea)
    {
        GameObjectPool itemPool = null;
        UITable dynamicTable = null;
        if (lotteryArea == LotteryDiyPayload.LotteryArea.RIGHT)
        {
            itemPool = _rightItemPool;
            dynamicTable = rightTable;
        }    
        else
        {
            itemPool = _leftItemPool;
            dynamicTable = leftTable;
        }
        
        // Parenting the item under the table lets Reposition lay it out.
        GameObject itemObject = itemPool.AddChild(dynamicTable.gameObject);
        itemObject.SetActive(true);
        LotteryDiyItemRenderer diyItem = itemObject.GetComponent<LotteryDiyItemRenderer>();
        diyItem.SetData(rewardData, lotteryArea);
        // ClearData removes these handlers again when the renderer is released.
        diyItem.onItemTipsDisplay += OnItemTipsDisplay;
        diyItem.onItemSinglePressed += OnItemSinglePressed;
        
        return diyItem;
    }
    
    #endregion
    
    #region Event handler

    private void AddEventHandler()
    {
        // Paired with RemoveEventHandler in OnClose. Without that call, item changes would keep
        // calling into a closed dialog.
        DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
    }
    
    private void RemoveEventHandler()
    {
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
    }
    
    #endregion
}
