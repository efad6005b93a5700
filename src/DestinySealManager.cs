/*
 * Runs the client side of a seal activity. A lazily created singleton manager subscribes to four
 * message hub actions. It keeps the player's pending reward picks in nine fixed slots with a
 * counter for each rank. It sends server requests whose replies are decoded into shared data and
 * announced through its delegates. The selection view reads and writes those picks through the
 * singleton, switches between rank tabs, and sends the save request on confirmation. The step
 * popup lists the decoded item-step entries, and the step actor hops a piece along ten board
 * squares, reporting each landing and the end of every move.
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

/// <summary>
/// Shared through Instance; its public delegates are how views learn of pick changes, play-state
/// changes, claims, resets and the start of play.
/// </summary>
public class DestinySealManager
{
    /// <summary>
    /// Chosen by GetCurrentState: Magic once decoded data holds any item-step entry, otherwise
    /// Selection.
    /// </summary>
    public enum State
    {
        Selection,
        Magic
    }

    /// <summary>
    /// Passed to OnMagicStateChanged; within this class only Ready is ever set, other values come
    /// from callers of SetMagicState.
    /// </summary>
    public enum PlayState
    {
        Ready,
        CardRotating,
        ActorMoving,
        None,
    }

    /// <summary>
    /// Extra payload sent with a state change; SetMagicState keeps the last non-null one and
    /// ClearSelectedReward drops it.
    /// </summary>
    public class PlayStateParam
    {
        public long sameCardNum;
        public long spendItemNum;
        public bool isEnd;
    }

    /// <summary>
    /// Ranks run from 1 to MAX_RANK, and selectedCountList is indexed by rank - 1.
    /// </summary>
    public const int MAX_RANK = 3;
    public const int MAGIC_CARD_NUM = 3;
    /// <summary>
    /// HasSelectedCountEnough needs exactly this many picks, and CheckFinished treats this many
    /// reward steps as the end of play.
    /// </summary>
    public const int REWARD_MAX_NUM = 9;

    private static DestinySealManager instance;

    public System.Action OnRequestClaim;
    public System.Action OnSelectedRewardChanged;
    public System.Action OnMagicDataStart;
    public System.Action OnMagicDataReset;

    /// <summary>
    /// Raised on every SetMagicState call, even when the state has not changed.
    /// </summary>
    public System.Action<PlayState, PlayStateParam> OnMagicStateChanged;
    private PlayState playState;
    private PlayStateParam playStateParam;

    private DestinySealData data = new DestinySealData();

    /// <summary>
    /// Slots of picked reward ids, where 0 marks a free slot; a removal leaves a gap that the next
    /// add fills first, so slot order is not pick order.
    /// </summary>
    private long[] selectedRewardIDList = new long[REWARD_MAX_NUM];

    /// <summary>
    /// Picks per rank, kept in step with the slots by AddSelectedReward and RemoveSelectedReward
    /// and never recomputed from them.
    /// </summary>
    private int[] selectedCountList = new int[MAX_RANK];

    public bool PlayAnim = true;

    public DestinySealManager()
    {
    }

    /// <summary>
    /// Created on first read, with no locking.
    /// </summary>
    public static DestinySealManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new DestinySealManager();
            }
            return instance;
        }
    }

    public DestinySealData Data
    {
        get { return data; }
    }

    /// <summary>
    /// Empties the slots and counters before subscribing, so no picks from an earlier session
    /// remain.
    /// </summary>
    public void Init()
    {
        List_Reset();
        for (int i = 0; i < MAX_RANK; i++)
        {
            selectedCountList[i] = 0;
        }

        MessageHub.inst.GetPortByAction("open_fate_seal").AddEvent(CommandOpen);
        MessageHub.inst.GetPortByAction("reopen_fate_seal").AddEvent(CommandReopen);
        MessageHub.inst.GetPortByAction("close_fate_seal").AddEvent(CommandClose);
        MessageHub.inst.GetPortByAction("pause_fate_seal").AddEvent(CommandPause);
    }

    /// <summary>
    /// Undoes Init's four subscriptions, clears picks and local data, and marks the activity data
    /// as not initialized.
    /// </summary>
    public void Dispose()
    {
        MessageHub.inst.GetPortByAction("open_fate_seal").RemoveEvent(CommandOpen);
        MessageHub.inst.GetPortByAction("reopen_fate_seal").RemoveEvent(CommandReopen);
        MessageHub.inst.GetPortByAction("close_fate_seal").RemoveEvent(CommandClose);
        MessageHub.inst.GetPortByAction("pause_fate_seal").RemoveEvent(CommandPause);

        ClearSelectedReward();
        ActivityManager.Intance.DestinySealData.Initialized = false;
    }

    /// <summary>
    /// Open and reopen both decode the pushed table into the activity-wide data, not into this
    /// manager's own data; a null push is ignored.
    /// </summary>
    private void CommandOpen(object obj)
    {
        if (obj == null)
        {
            return;
        }

        ActivityManager.Intance.DestinySealData.Decode(obj as Hashtable);
    }

    private void CommandReopen(object obj)
    {
        if (obj == null)
        {
            return;
        }

        ActivityManager.Intance.DestinySealData.Decode(obj as Hashtable);
    }

    /// <summary>
    /// Close and pause behave the same: close the main dialog if it exists, drop picks and local
    /// data, then clear the activity data.
    /// </summary>
    private void CommandClose(object obj)
    {
        if (UI.UIManager.inst.IsDlgExist("Activity/DestinySealMainDialog"))
        {
            UI.UIManager.inst.CloseDlg();
        }
        ClearSelectedReward();
        ActivityManager.Intance.DestinySealData.Clear();
    }

    private void CommandPause(object obj)
    {
        if (UI.UIManager.inst.IsDlgExist("Activity/DestinySealMainDialog"))
        {
            UI.UIManager.inst.CloseDlg();
        }
        ClearSelectedReward();
        ActivityManager.Intance.DestinySealData.Clear();
    }


    // request my info, include selection & magic, 
    public void RequestGetMyInfo(Action complete)
    {
        // On success the reply replaces local data and the state returns to Ready before complete
        // runs; on failure complete is never called.
        RequestManager.inst.SendRequest("fateSeal:getMyInfo", null, (bool success, object payload) =>
        {
            if (success)
            {
                data.Decode(payload as Hashtable);
                SetMagicState(PlayState.Ready);
                if (complete != null)
                {
                    complete.Invoke();
                }
            }
        });
    }

    public void RequestSaveLottery()
    {
        // Only filled slots are sent, so gaps left by removals never reach the server.
        ArrayList list = new ArrayList();

        for (int i = 0; i < selectedRewardIDList.Length; i++)
        {
            long id = selectedRewardIDList[i];
            if (id != 0)
            {
                list.Add(id);
            }
        }

        Hashtable postData = new Hashtable();
        postData["selected"] = list;

        RequestManager.inst.SendRequest("fateSeal:saveLottery", postData, (bool success, object payload) =>
        {
            if (success)
            {
                // The reply is decoded before the state change so OnMagicStateChanged and
                // OnMagicDataStart listeners see the new data.
                data.Decode(payload as Hashtable);

                // change magic state
                SetMagicState(PlayState.Ready);
                if (OnMagicDataStart != null)
                {
                    OnMagicDataStart();
                }
            }
        });
    }

    // request magic play, do the logic calculate
    public void RequestPlay(Action<long, long, bool> complete)
    {
        // The reply is decoded first so that CheckFinished counts the updated reward steps;
        // complete receives open_result, spend_item_number and the finished flag in that order.
        // Example: nine reward steps after decoding give isFinished true.
        RequestManager.inst.SendRequest("fateSeal:open", null, (bool success, object payload) =>
        {
            if (success)
            {
                Hashtable orgData = payload as Hashtable;
                data.Decode(orgData);

                long spendItemNumber = Utils.TryParseLong(orgData, "spend_item_number");
                long result = Utils.TryParseLong(orgData, "open_result");

                bool isFinished = CheckFinished();

                if (complete != null)
                {
                    complete.Invoke(result, spendItemNumber, isFinished);
                }
            }
        });
    }

    public void RequestClaim(bool isRecharge, Action complete)
    {
        Hashtable postData = new Hashtable();
        // isRecharge true sends type 0 and false sends 1, the reverse of RequestReset's mapping,
        // where true sends 1.
        postData["type"] = isRecharge ? 0 : 1;
        RequestManager.inst.SendRequest("fateSeal:claim", postData, (bool success, object payload) =>
        {
            if (success)
            {
                Hashtable orgData = payload as Hashtable;
                data.Decode(orgData);

                // complete runs before OnRequestClaim listeners, and both run after the reply is
                // decoded.
                if (complete != null)
                {
                    complete.Invoke();
                }

                if (OnRequestClaim != null)
                {
                    OnRequestClaim.Invoke();
                }
            }
        });
    }

    public void RequestReset(bool adjust, Action complete)
    {
        Hashtable postData = new Hashtable();
        postData["type"] = adjust ? 1 : 0;
        RequestManager.inst.SendRequest("fateSeal:reset", postData, (bool success, object payload) =>
        {
            if (success)
            {
                // Picks are cleared before decoding because ClearSelectedReward also clears data;
                // clearing afterwards would wipe the fresh reply.
                ClearSelectedReward();

                Hashtable orgData = payload as Hashtable;
                data.Decode(orgData);

                if (complete != null)
                {
                    complete.Invoke();
                }

                if (OnMagicDataReset != null)
                {
                    OnMagicDataReset.Invoke();
                }
            }
        });
    }

    public void RequestBroadcast(Action complete)
    {
        // Only success triggers complete; the reply is not decoded.
        RequestManager.inst.SendRequest("fateSeal:sendBroadcast", null, (bool success, object payload) =>
        {
            if (success)
            {
                if (complete != null)
                {
                    complete.Invoke();
                }
            }
        });
    }

    public bool ShowDestinySeal()
    {
        int now = NetServerTime.inst.ServerTimestamp;
        DestinySealActivityData destiny = ActivityManager.Intance.DestinySealData;
        // Both bounds are exclusive, so at exactly StartTime or EndTime this returns false.
        if (destiny.StartTime < now && now < destiny.EndTime)
        {
            return true;
        }

        return false;
    }

    public State GetCurrentState()
    {
        if (data.ItemStepDic.Count > 0)
        {
            return State.Magic;
        }

        return State.Selection;
    }

    public DestinySealGroupInfo GetCurrentGroupInfo()
    {
        // The group id comes from the activity-wide data, not this manager's data; callers treat a
        // null group as absent.
        long groupID = ActivityManager.Intance.DestinySealData.GroupID;
        return ConfigManager.inst.DB_DestinySealGroup.GetInfo(groupID);
    }

    public bool CheckFinished()
    {
        // Uses >= so that any count at or past REWARD_MAX_NUM counts as finished.
        return data.RewardStepList.Count >= REWARD_MAX_NUM;
    }

    public bool CheckCanGetMore()
    {
        DestinySealGroupInfo groupInfo = GetCurrentGroupInfo();
        if (groupInfo == null)
        {
            return false;
        }

        // show red dot, can claim reward or daily claim
        bool hasReward = Data.GetCanClaimCount() > 0;
        // The daily part needs today's score to reach the group's threshold and the daily reward
        // not yet claimed.
        bool hasDaily = Data.CurrentDailyScore >= groupInfo.GetItemDailyScore && !Data.IsDailyClaimed;
        return hasReward || hasDaily;
    }

    public long[] SelectedRewardIDList
    {
        get { return selectedRewardIDList; }
    }

    public long GetNotEnoughRank()
    {
        DestinySealGroupInfo groupInfo = GetCurrentGroupInfo();
        if (groupInfo == null)
        {
            return 0;
        }

        // Scans from the highest rank down and returns the first rank below its configured
        // maximum, or 0 when every rank is full. Example: maxima 1, 3, 5 and counts 1, 2, 5 give
        // rank 2.
        for (int rank = MAX_RANK; rank >= 1; rank--)
        {
            int selectedCount = selectedCountList[rank - 1];
            long maxNum = groupInfo.GetMaxByRank(rank);
            if (selectedCount < maxNum)
            {
                return rank;
            }
        }

        return 0;
    }

    /// <summary>
    /// rank must be 1..MAX_RANK because it indexes rank - 1 directly. With no group this returns
    /// true, so the view refuses new picks.
    /// </summary>
    public bool CheckSelectedRewardEnough(long rank)
    {
        DestinySealGroupInfo groupInfo = GetCurrentGroupInfo();
        if (groupInfo == null)
        {
            return true;
        }

        int selectedCount = selectedCountList[rank - 1];
        long maxNum = groupInfo.GetMaxByRank(rank);
        if (selectedCount >= maxNum)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool CheckSelected(long id)
    {
        return List_HasSelected(id);
    }

    public void AddSelectedReward(long rank, long id)
    {
        // Rejects an out-of-range rank, a duplicate id or a full slot array without raising an
        // event; the per-rank maximum is not checked here, so the view checks
        // CheckSelectedRewardEnough first.
        if (rank < 1 || rank > selectedCountList.Length)
        {
            return;
        }

        if (List_HasSelected(id) || List_GetSelectedCount() >= REWARD_MAX_NUM)
        {
            return;
        }

        List_AddSelected(id);
        selectedCountList[rank - 1]++;

        if (OnSelectedRewardChanged != null)
        {
            OnSelectedRewardChanged.Invoke();
        }
    }

    public void RemoveSelectedReward(long rank, long id)
    {
        // The rank counter drops only when the id was found, and never below 0; rank is not
        // range-checked here, so it must be 1..MAX_RANK.
        if (List_RemoveSelected(id))
        {
            int count = selectedCountList[rank - 1];
            selectedCountList[rank - 1] = Math.Max(0, count - 1);

            if (OnSelectedRewardChanged != null)
            {
                OnSelectedRewardChanged.Invoke();
            }
        }
    }

    public void ClearSelectedReward()
    {
        // Also clears the decoded data, so this resets more than the picks.
        data.Clear();

        selectedCountList = new int[MAX_RANK];

        List_Reset();

        // Raised even when nothing was picked.
        if (OnSelectedRewardChanged != null)
        {
            OnSelectedRewardChanged.Invoke();
        }

        playStateParam = null;
    }

    public bool HasSelectedCountEnough()
    {
        // Exact equality; the slots hold at most REWARD_MAX_NUM ids, so this is true only when
        // every slot is filled.
        return List_GetSelectedCount() == REWARD_MAX_NUM;
    }

    #region helper list functions
    private bool List_HasSelected(long id)
    {
        for (int i = 0; i < selectedRewardIDList.Length; i++)
        {
            long selectedID = selectedRewardIDList[i];
            if (selectedID == id)
            {
                return true;
            }
        }

        return false;
    }

    private int List_GetSelectedCount()
    {
        int result = 0;
        for (int i = 0; i < selectedRewardIDList.Length; i++)
        {
            long id = selectedRewardIDList[i];
            if (id != 0)
            {
                result++;
            }
        }

        return result;
    }

    /// <summary>
    /// Fills the first free slot, so after a removal a new id takes the gap instead of going last;
    /// returns false when every slot is full.
    /// </summary>
    private bool List_AddSelected(long id)
    {
        for (int i = 0; i < selectedRewardIDList.Length; i++)
        {
            long storeID = selectedRewardIDList[i];
            if (storeID == 0)
            {
                selectedRewardIDList[i] = id;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clears only the first matching slot; AddSelectedReward keeps ids unique.
    /// </summary>
    private bool List_RemoveSelected(long id)
    {
        for (int i = 0; i < selectedRewardIDList.Length; i++)
        {
            long storeID = selectedRewardIDList[i];
            if (storeID == id)
            {
                selectedRewardIDList[i] = 0;
                return true;
            }
        }

        return false;
    }

    private void List_Reset()
    {
        for (int i = 0; i < selectedRewardIDList.Length; i++)
        {
            selectedRewardIDList[i] = 0;
        }
    }

    private int CompareReward(long idA, long idB)
    {
        DestinySealMainInfo infoA = ConfigManager.inst.DB_DestinySealMain.GetInfo(idA);
        DestinySealMainInfo infoB = ConfigManager.inst.DB_DestinySealMain.GetInfo(idB);

        if (infoA.Rank != infoB.Rank)
        {
            return (int)(infoA.Rank - infoB.Rank);
        }

        return (int)(idA - idB);
    }
    #endregion

    #region magic rewards
    public long GetCurrentStep()
    {
        // Starts at 0 before any reward step is recorded and grows with each decoded step.
        return data.RewardStepList.Count;
    }

    public long GetCurrentEnergy()
    {
        DestinySealGroupInfo groupInfo = GetCurrentGroupInfo();
        if (groupInfo == null)
        {
            return 0;
        }
        // Read live from the bag for the group's spend item, not from decoded data.
        return ItemBag.Instance.GetItemCount(groupInfo.SpendItemID);
    }

    public long GetCurrentEnergyCost()
    {
        DestinySealGroupInfo groupInfo = GetCurrentGroupInfo();
        if (groupInfo == null)
        {
            return 0;
        }
        long currentStep = GetCurrentStep();
        // The cost depends on the current step, so it is looked up from the group config on each
        // call.
        long spendItem = groupInfo.GetSpendNum(currentStep);
        return spendItem;
    }

    public int GetCurrentCardNum()
    {
        long currentStep = GetCurrentStep();
        return (int)ConfigManager.inst.DB_DestinySealCard.GetCardNumByStep(currentStep);
    }

    public void SetMagicState(PlayState state, PlayStateParam param = null)
    {
        // A null param keeps the previous payload, so listeners get the last non-null param
        // together with the new state.
        playState = state;
        if (param != null)
        {
            playStateParam = param;
        }

        if (OnMagicStateChanged != null)
        {
            OnMagicStateChanged.Invoke(playState, playStateParam);
        }
    }

    public bool CanPlay()
    {
        // check energy
        DestinySealGroupInfo groupInfo = GetCurrentGroupInfo();
        if (groupInfo == null)
        {
            return false;
        }
        long currentStep = GetCurrentStep();
        long spendItem = groupInfo.GetSpendNum(currentStep);
        long itemCount = GetCurrentEnergy();

        // Equal counts are enough: a cost of 5 with 5 items in the bag returns true.
        return itemCount >= spendItem;
    }


    #endregion
}


/// <summary>
/// One selectable reward icon; a click goes to the view's callback, and the selection flag only
/// drives the highlight.
/// </summary>
public class DestinySealRewardSelectItem : MonoBehaviour
{
    public System.Action<DestinySealRewardSelectItem> CallbackSelect;

    public ItemIconRenderer itemIcon;
    public GameObject goSelection;

    public DestinySealMainInfo info;

    private bool isSelected;

    public void SetData(DestinySealMainInfo info)
    {
        this.info = info;
        itemIcon.SetData(info.ItemID, string.Empty, false, (int)info.Number);
    }

    public bool IsSelected
    {
        get { return isSelected; }
        // The setter also shows or hides goSelection, so the highlight always matches the flag.
        set
        {
            isSelected = value;
            Utils.SetActive(goSelection, isSelected);
        }
    }

    public void OnItemClick()
    {
        if (CallbackSelect != null)
        {
            CallbackSelect(this);
        }
        AudioManager.Instance.PlaySound("sfx_ui_click", false);
    }

    /// <summary>
    /// Press starts a delayed item tip, and release stops it.
    /// </summary>
    public void OnItemPress()
    {
        if (info != null)
        {
            Utils.DelayShowTip(info.ItemID, transform, 0, 0, 0);
        }
    }

    public void OnItemRelease()
    {
        Utils.StopShowItemTip();
    }
}


public class DestinySealRewardSelectView : MonoBehaviour
{
    public UIToggle[] toggleTierList;
    public UILabel labelTierTip;
    public DestinySealRewardSelectItem itemTemplate;
    public UIGrid gridItem;
    public UIButton buttonConfirm;

    private long groupID;
    private DestinySealGroupInfo groupInfo;

    private GameObjectPool poolRewardItem = new GameObjectPool();

    /// <summary>
    /// Items currently taken from the pool for the shown rank; released and refilled on every rank
    /// switch.
    /// </summary>
    private List<DestinySealRewardSelectItem> rewardItemList = new List<DestinySealRewardSelectItem>();

    #region life life cycle
    /// <summary>
    /// Must run before SetData, because SetData's toggle click renders items through the pool set
    /// up here.
    /// </summary>
    public void Init()
    {
        poolRewardItem.Initialize(itemTemplate.gameObject, gridItem.gameObject);

        foreach (var toggle in toggleTierList)
        {
            UIEventListener.Get(toggle.gameObject).onClick = OnToggleTierClick;
        }
        UIEventListener.Get(buttonConfirm.gameObject).onClick = OnConfirmClick;
    }

    /// <summary>
    /// rank here is a zero-based toggle index, while OnToggleTierClick passes index + 1 as the
    /// rank. Example: SetData(id, 0) shows rank 1. An index outside the toggle list leaves the grid
    /// unchanged.
    /// </summary>
    public void SetData(long groupID, int rank)
    {
        this.groupID = groupID;
        groupInfo = ConfigManager.inst.DB_DestinySealGroup.GetInfo(groupID);

        if (0 <= rank && rank <= toggleTierList.Length - 1)
        {
            var toggle = toggleTierList[rank];
            toggle.startsActive = true;
            OnToggleTierClick(toggle.gameObject);
        }
    }

    public void Dispose()
    {
        // Detaches the handlers, returns every shown item to the pool, then clears the pool and
        // the list.
        foreach (var toggle in toggleTierList)
        {
            UIEventListener.Get(toggle.gameObject).onClick = null;
        }
        UIEventListener.Get(buttonConfirm.gameObject).onClick = null;

        foreach (var itemView in rewardItemList)
        {
            poolRewardItem.Release(itemView.gameObject);
        }
        poolRewardItem.Clear();
        rewardItemList.Clear();
    }
    #endregion

    #region rewards
    private void UpdateRewards(int rank)
    {
        // clear cache first
        for (int i = 0; i < rewardItemList.Count; i++)
        {
            DestinySealRewardSelectItem item = rewardItemList[i];
            poolRewardItem.Release(item.gameObject);
        }
        rewardItemList.Clear();

        // load data
        List<DestinySealMainInfo> currentRankItemList = ConfigManager.inst.DB_DestinySealMain.GetInfoListByRank(groupID, rank);
        for (int i = 0; i < currentRankItemList.Count; i++)
        {
            DestinySealMainInfo info = currentRankItemList[i];
            GameObject newItem = poolRewardItem.AddChild(gridItem.gameObject);
            DestinySealRewardSelectItem itemView = newItem.GetComponent<DestinySealRewardSelectItem>();
            Utils.SetActive(itemView.gameObject, true);
            itemView.SetData(info);
            itemView.CallbackSelect = OnItemSelect;
            rewardItemList.Add(itemView);

            // Each item's highlight is restored from the manager, so picks stay visible when
            // switching tabs.
            bool isSelected = DestinySealManager.Instance.CheckSelected(info.internalId);
            itemView.IsSelected = isSelected;
        }

        // The template is kept hidden so that only pooled copies show in the grid.
        Utils.SetActive(itemTemplate.gameObject, false);

        gridItem.Reposition();

        UpdateRankTip(rank);
    }

    private void UpdateRankTip(int rank)
    {
        // Counts this rank's picks by checking the manager's slots rather than selectedCountList;
        // red shows that the rank is full.
        List<DestinySealMainInfo> currentRankItemList = ConfigManager.inst.DB_DestinySealMain.GetInfoListByRank(groupID, rank);
        int count = 0;
        for (int i = 0; i < currentRankItemList.Count; i++)
        {
            DestinySealMainInfo info = currentRankItemList[i];
            bool isSelected = DestinySealManager.Instance.CheckSelected(info.internalId);
            if (isSelected)
            {
                count++;
            }
        }

        long maxNum = groupInfo.GetMaxByRank(rank);
        // The arguments pair placeholder keys "0", "1", "2" with the rank, the count and the
        // maximum.
        labelTierTip.text = Utils.XLAT("tavern_destiny_choose_prize_conditions", new object[] { "0", rank.ToString(), "1", count.ToString(), "2", maxNum });
        labelTierTip.color = count >= maxNum ? Color.red : Utils.GetColorFromHex(0xf4c6ff);
    }
    #endregion

    #region events
    private void OnConfirmClick(GameObject go)
    {
        // With fewer than REWARD_MAX_NUM picks, it jumps to the highest unfilled rank and plays
        // the warning instead of asking.
        if (!DestinySealManager.Instance.HasSelectedCountEnough())
        {
            GoToNotEnoughRank();
            ShowWarning();
            return;
        }

        // confirm lottery
        MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
        param.title = I2.Loc.ScriptLocalization.Get("id_uppercase_notice", true);
        param.content = I2.Loc.ScriptLocalization.Get("tavern_destiny_pick_rewards_final_description", true);
        param.yes = I2.Loc.ScriptLocalization.Get("id_yes", true);
        param.no = I2.Loc.ScriptLocalization.Get("id_no", true);
        param.yesCallback = () =>
                {
                    // The save request is sent only from the dialog's yes button; no does nothing.
                    DestinySealManager.Instance.RequestSaveLottery();
                };
        param.noCallback = () =>
                {
                };
        param.style = MessageBoxWith2Buttons.Style.BlueRed;
        UI.UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);

        // The sound plays when the dialog opens, not on yes.
        AudioManager.Instance.PlaySound("sfx_city_hero_summon", false);
    }

    private void OnToggleTierClick(GameObject go)
    {
        // Maps the clicked toggle to its index; an object not in the list falls back to index 0,
        // which is rank 1.
        int rank = 0;
        for (int i = 0; i < toggleTierList.Length; i++)
        {
            if (toggleTierList[i].gameObject == go)
            {
                rank = i;
                break;
            }
        }
        UpdateRewards(rank + 1);
    }

    private void OnItemSelect(DestinySealRewardSelectItem item)
    {
        // can't select more item
        if (!item.IsSelected && DestinySealManager.Instance.CheckSelectedRewardEnough(item.info.Rank))
        {
            ShowWarning();
            return;
        }

        item.IsSelected = !item.IsSelected;

        // update in selected manager
        if (item.IsSelected)
        {
            DestinySealManager.Instance.AddSelectedReward(item.info.Rank, item.info.internalId);

            bool isEnough = DestinySealManager.Instance.CheckSelectedRewardEnough(item.info.Rank);
            if (isEnough)
            {
                // goto next tier
                for (long rank = DestinySealManager.MAX_RANK; rank >= 1; rank--)
                {
                    bool isCardEnoughForRank = DestinySealManager.Instance.CheckSelectedRewardEnough(rank);
                    if (!isCardEnoughForRank)
                    {
                        UIToggle toggle = toggleTierList[rank - 1];
                        toggle.value = true;
                        OnToggleTierClick(toggle.gameObject);
                        break;
                    }
                }
            }
        }
        else
        {
            DestinySealManager.Instance.RemoveSelectedReward(item.info.Rank, item.info.internalId);
        }

        UpdateRankTip((int)item.info.Rank);
    }

    private void GoToNotEnoughRank()
    {
        // 0 means every rank is full, so no tab changes.
        long rank = DestinySealManager.Instance.GetNotEnoughRank();
        if (rank != 0)
        {
            UIToggle toggle = toggleTierList[rank - 1];
            toggle.value = true;
            OnToggleTierClick(toggle.gameObject);
        }
    }

    private void ShowWarning()
    {
        // The warning is just the tip label's Animation, played if present.
        Animation ani = labelTierTip.GetComponent<Animation>();
        if (ani != null)
        {
            ani.Play();
        }
    }
    #endregion
}

/// <summary>
/// On show, builds one step item for each entry in the decoded item-step dictionary; on hide,
/// empties the grid so the next show starts fresh.
/// </summary>
public class DestinySealRewardStepPopup : Popup
{
    public DestinySealStepItem itemTemplate;
    public UIGrid gridRewards;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        var itemList = DestinySealManager.Instance.Data.ItemStepDic;

        var enumerator = itemList.GetEnumerator();
        while (enumerator.MoveNext())
        {
            // Each entry gets a fresh instance rather than a pooled one.
            DestinySealStepItem newItem = UnityEngine.Object.Instantiate(itemTemplate.gameObject).GetComponent<DestinySealStepItem>();
            newItem.transform.SetParent(gridRewards.transform);
            // SetParent keeps world position by default, so local position and scale are reset
            // after reparenting.
            newItem.transform.localPosition = UnityEngine.Vector3.zero;
            newItem.transform.localScale = UnityEngine.Vector3.one;

            newItem.gameObject.SetActive(true);

            long id = enumerator.Current.Key;
            long step = enumerator.Current.Value;

            newItem.SetData(id, step);
        }
        itemTemplate.gameObject.SetActive(false);
        gridRewards.Reposition();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        UIUtils.CleanGrid(gridRewards);
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(this.ID);
    }
}

/// <summary>
/// Hops a piece across ten board squares; MoveForward queues the squares, and Update animates one
/// hop at a time, firing CallbackStep on each landing and CallbackComplete at the end.
/// </summary>
public class DestinySealStepActor : MonoBehaviour
{
    private const string CHESS_MAN_FORWARD = "Texture/FateSeal/chessman_forward";
    private const string CHESS_MAN_RIGHT = "Texture/FateSeal/chessman_right";
    private const string CHESS_MAN_LEFT = "Texture/FateSeal/chessman_left";
    private const string CHESS_MAN_BACKWARD = "Texture/FateSeal/chessman_backward";

    public System.Action<int> CallbackStep;
    public System.Action CallbackComplete;

    /// <summary>
    /// Seconds per hop; t advances by deltaTime / Duration.
    /// </summary>
    public float Duration;
    public float JumpHeight; // higher  value is higher jump
    public UITexture texHead;

    private string headName;
    /// <summary>
    /// Board index where the actor rests between moves; updated only when a move finishes, or by
    /// SetPosition.
    /// </summary>
    private int currentStep = 0;
    private Transform[] stepList;

    private int step;  // current move step  , not seal's step
    private float t;
    /// <summary>
    /// Positions for the pending move, from the start square to the destination inclusive; empty
    /// when idle.
    /// </summary>
    private List<Vector3> posList = new List<Vector3>();

    private void Update()
    {
        // Runs only while a move is pending; t is squared before interpolating, so each hop starts
        // slow and speeds up.
        if (posList.Count > 0 && step < posList.Count - 1)
        {
            Vector3 startPos = posList[step];
            Vector3 targetPos = posList[step + 1];
            // The control point sits halfway between the squares, raised by JumpHeight; a
            // quadratic Bezier peaks at half that height.
            Vector3 middlePos = (startPos + targetPos) * 0.5f + Vector3.up * JumpHeight;

            t += Time.deltaTime / Duration;
            transform.localPosition = BezierLerp(startPos, middlePos, targetPos, t * t);


            // up 0-45
            // right 45-135
            // down 135-180
            UpdateHeadDirection(targetPos, startPos);

            // On landing, CallbackStep gets the absolute board index. Example: from square 2 with
            // deltaStep 3, the hops report 3, 4 and 5, then currentStep becomes 5.
            if (t >= 1f)
            {
                step++;
                t = 0f;
                if (CallbackStep != null)
                {
                    CallbackStep(currentStep + step);
                }

                if (step == posList.Count - 1)
                {
                    currentStep = currentStep + posList.Count - 1;
                    posList.Clear();

                    if (CallbackComplete != null)
                    {
                        CallbackComplete();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requires exactly ten squares, matching MoveForward's limit of index 9; otherwise it logs and
    /// returns without storing them. The head faces the next square, or forward on the last one.
    /// </summary>
    public void Init(Transform[] stepList, int currentStep)
    {
        if (stepList.Length != 10)
        {
            Debug.LogError("wrong itemIconList size for actor");
            return;
        }
        this.stepList = stepList;

        if (currentStep < stepList.Length - 1)
        {
            Vector3 nextPos = stepList[currentStep + 1].localPosition;
            Vector3 currentPos = stepList[currentStep].localPosition;
            UpdateHeadDirection(nextPos, currentPos);
        }
        else
        {
            ShowHead(CHESS_MAN_FORWARD);
        }
        SetPosition(currentStep);
    }

    public void Dispose()
    {
        stepList = null;
        posList.Clear();
        posList = null;
    }

    public void MoveForward(int deltaStep)
    {
        // Rejects negative deltas and destinations past square 9. A deltaStep of 0 queues one
        // position, which Update ignores, so no callback fires.
        if (deltaStep < 0)
        {
            Debug.LogError("wrong delta step for actor");
            return;
        }

        if (currentStep + deltaStep > 9)
        {
            Debug.LogError("wrong destination for actor");
            return;
        }

        // Replaces any move in progress; the new move starts from currentStep, which has not
        // advanced for unfinished hops.
        posList.Clear();
        for (int i = currentStep ; i <= currentStep + deltaStep; i++)
        {
            Transform target = stepList[i];
            posList.Add(target.localPosition);
        }
        step = 0;
        t = 0f;
    }

    /// <summary>
    /// Jumps straight to the square and fires CallbackComplete but not CallbackStep.
    /// </summary>
    public void MoveInstant(int step)
    {
        SetPosition(step);

        if (CallbackComplete != null)
        {
            CallbackComplete();
        }
    }

    public void SetPosition(int newStep)
    {
        // Clamps to the board, so -1 becomes 0 and 12 becomes 9.
        if (newStep < 0)
        {
            newStep = 0;
        }
        else if (newStep > stepList.Length - 1)
        {
            newStep = stepList.Length - 1;
        }

        currentStep = newStep;
        transform.localPosition = stepList[newStep].localPosition;
    }

    private void UpdateHeadDirection(Vector3 nextPos, Vector3 currentPos)
    {
        // change head direction
        Vector3 dir = nextPos - currentPos;
        // The angle is unsigned from local up, so between 45 and 135 degrees the sign of x picks
        // right or left. Example: dir (1, 0, 0) gives 90 degrees, so right; exactly 135 counts as
        // backward.
        float angle = Vector3.Angle(dir, Vector3.up);

        if (angle < 45f)
        {
            ShowHead(CHESS_MAN_FORWARD);
        }
        else if (45f <= angle && angle < 135f)
        {
            if (dir.x > 0)
            {
                ShowHead(CHESS_MAN_RIGHT);
            }
            else
            {
                ShowHead(CHESS_MAN_LEFT);
            }
        }
        else
        {
            ShowHead(CHESS_MAN_BACKWARD);
        }
    }

    private void ShowHead(string head)
    {
        // Remembers the last texture name, so repeated calls during a hop do not rebuild the same
        // texture.
        if (headName != head)
        {
            BuilderFactory.Instance.HandyBuild(texHead, head, null, true, true, string.Empty);
            headName = head;
        }
    }

    private Vector3 BezierLerp(Vector3 start, Vector3 middle, Vector3 end, float t)
    {
        // The clamping matters because t is past 1 on a hop's last frame; the piece then lands
        // exactly on the target square.
        if (t <= 0f)
        {
            return start;
        }
        else if (t >= 1f)
        {
            return end;
        }
        else
        {
            return (1 - t) * (1 - t) * start + 2f * t * (1 - t) * middle + t * t * end;
        }
    }

}
