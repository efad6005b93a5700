/*
 * Shows a two-part picker for one reward grade: a top scroll list of rewards built from the main
 * reward map, and a bottom row of maxCount booth slots. Clicking a reward fills the next free
 * booth. Clicking a booth, or a reward's check box, releases it. selectedRewards and boothDatas
 * are kept in step, and the booths are redrawn packed from the left. When the count reaches
 * maxCount, the chosen config ids are gathered into SelectedItems and OnBoothFullHandler is
 * raised. Items are built only on the first Show, and the overload taking earlier selections
 * replays them once by simulating clicks.
 */
using System.Collections.Generic;
using System;
using UI;
using I2.Loc;
using UnityEngine;
using System.Linq;

public class RewardSelectionRender : MonoBehaviour
{
    /// <summary>
    /// Localization keys; SLOT_NUM is filled with parameter "0" and ADD_DIS with "0" and "1"
    /// through ScriptLocalization.GetWithPara.
    /// </summary>
    const string SLOT_NUM = "tavern_chance_slot_number";
    const string SLOT_FULL = "toast_tavern_wheel_slot_full";
    const string SLOT_EMPTY = "toast_tavern_wheel_pool_empty";
    const string ROULETTE_CLOSED = "tavern_chance_closed_description";
    const string ADD_DIS = "tavern_chance_confirm_add_description";
    const string SELECT_WARNING = "toast_tavern_wheel_reward_select";

    public UIScrollView topScrollView;
    public UITable topTable;
    public UIScrollView bottomScrollView;
    public UITable bottomTable;
    public GameObject topTemplate;
    public GameObject bottomTemplate;
    public UILabel normalLabel;
    public UILabel selectedLabel;
    public UILabel tips;

    /// <summary>
    /// Reward entries that pass the filter in CreateRewards; each render gets its own
    /// RewardItemData copied from these.
    /// </summary>
    List<RewardItemData> itemMap = new List<RewardItemData>();
    /// <summary>
    /// Renders in pick order, one entry per filled booth, so the same render can appear more than
    /// once.
    /// </summary>
    List<RewardItemRender> selectedRewards = new List<RewardItemRender>();
    List<RewardItemRender> rewardRenderList = new List<RewardItemRender>();
    /// <summary>
    /// A fixed set of maxCount booth renders; boothDatas[i] is what boothRenderList[i] shows.
    /// </summary>
    List<BoothItemRender> boothRenderList = new List<BoothItemRender>();
    /// <summary>
    /// Contents of the filled booths in pick order, appended on a pick and removed on a release.
    /// </summary>
    List<BoothItemData> boothDatas = new List<BoothItemData>();

    Dictionary<int, int> rewardMap = new Dictionary<int, int>();
    /// <summary>
    /// Keyed by mainId and holding the item id and count of each top render; ApplySelectedRewards
    /// and the packing step read it.
    /// </summary>
    Dictionary<long, RewardPair> rewardPairMap = new Dictionary<long, RewardPair>();
    List<MainRewardMap> mainRewardMap = new List<MainRewardMap>();

    /// <summary>
    /// Config internal ids of the picks, rebuilt only when every booth is filled.
    /// </summary>
    List<long> selectedItems = new List<long>();

    List<Reward> rewardList;
    /// <summary>
    /// Ids chosen earlier, passed to the first Show overload; while it is non-null, releasing a
    /// booth sets resetRule.
    /// </summary>
    List<long> haveSelected;

    int maxCount;
    /// <summary>
    /// Number of filled booths; after an increment, selectedCount - 1 is the booth index for the
    /// new pick.
    /// </summary>
    int selectedCount = 0;
    private bool initialized;
    bool resetRule;

    /// <summary>
    /// Makes the replay of earlier selections run only once for this component.
    /// </summary>
    bool haveAppliedSelections = false;

    public Action<RewardSelectionRender> OnBoothFullHandler;

    int grade = 0;
    public int Grade
    {
        set
        {
            grade = value;
        }
        get
        {
            return grade;
        }
    }

    /// <summary>
    /// Zero-based position of this grade, e.g. grade 1 gives 0.
    /// </summary>
    public int Index
    {
        get { return grade - 1; }
    }

    public List<long> SelectedItems
    {
        get { return selectedItems; }
    }

    
    /// <summary>
    /// haveSelected is stored and the main Show runs before the replay, so the top renders exist
    /// when it starts. haveSelected must be non-null on the first call, since ApplySelectedRewards
    /// reads its Count. If rewardList is null, the main Show returns early, but the replay still
    /// runs and is marked done.
    /// </summary>
    public void Show(List<long> haveSelected, List<Reward> rewardList, List<MainRewardMap> mainRewardMap, int maxCount, int grade)
    {
        this.haveSelected = haveSelected;
        Show(rewardList, mainRewardMap, maxCount, grade);
        if (!haveAppliedSelections)
        {
            ApplySelectedRewards();
        }
    }

    /// <summary>
    /// The object is activated even when rewardList is null; in that case the stored data and UI
    /// are left as they were.
    /// </summary>
    public void Show(List<Reward> rewardList, List<MainRewardMap> mainRewardMap, int maxCount, int grade)
    {
        this.gameObject.SetActive(true);

        if (rewardList == null)
            return;

        this.rewardList = rewardList;
        this.mainRewardMap = mainRewardMap;
        this.maxCount = maxCount;
        this.grade = grade;
        UpdateUI();
    }

    private void UpdateUI()
    {
        // Items are built on the first update only. Later calls refresh just the tips text, so a
        // changed maxCount or reward map rebuilds neither booths nor rewards.
        if (!initialized)
        {
            CreateItems();
            initialized = true;
        }

        // Fills the confirm text with the reward count as "0" and the slot limit as "1", e.g. 12
        // rewards and 3 slots.
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("0", rewardList.Count.ToString());
        param.Add("1", maxCount.ToString());
        tips.text = ScriptLocalization.GetWithPara(ADD_DIS, param);
    }

    /// <summary>
    /// For each earlier id, finds the render whose mainId equals it and whose item id and count
    /// match the config's first reward, then selects it through OnRewardItemClicked. The usual
    /// guards therefore apply: if the roulette is paused or closed, or the booths are full, nothing
    /// is picked, yet the replay is still marked done.
    /// </summary>
    private void ApplySelectedRewards()
    {
        for (int index = 0; index < haveSelected.Count; index++)
        {
            for (int i = 0; i < rewardRenderList.Count; i++)
            {
                TavernWheelMainInfo tavernWheelMainInfo = ConfigManager.inst.DB_TavernWheelMain.Get(haveSelected[index]);
                if (tavernWheelMainInfo != null)
                {
                    List<Reward.RewardsValuePair> rewards = tavernWheelMainInfo.rewards.GetRewards();
                    // Ids whose config has a non-positive first reward are skipped, as in
                    // CreateRewards; the config must list at least one reward.
                    if (rewards[0].internalID > 0 && rewards[0].value > 0)
                    {
                        long internalID = rewardRenderList[i].Data.itemId;
                        long id = rewardRenderList[i].Data.mainId;
                        int rewardValue = rewardPairMap[id].value;
                        if (internalID == rewards[0].internalID && rewardValue == rewards[0].value && id == haveSelected[index])
                        {
                            OnRewardItemClicked(rewardRenderList[i]);
                            // Stops at the first match, so each earlier id fills at most one
                            // booth.
                            break;
                        }
                    }
                }
            }
        }

        haveAppliedSelections = true;
    }

    /// <summary>
    /// E.g. grade 2, count 1 and maxCount 3 give the localized slot text followed by "(1/3)". The
    /// normal and selected tab labels get the same string.
    /// </summary>
    public void RefreshTabTitles(int grade, int count, int maxCount)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();

        param.Add("0", grade.ToString());
        string gradeCount = string.Format("({0}/{1})", count, maxCount);
        string slotNumFmt = ScriptLocalization.GetWithPara(SLOT_NUM, param) + gradeCount;
        selectedLabel.text = normalLabel.text = slotNumFmt;
    }

    private void CreateItems()
    {
        CreateRewards();
        CreateEmpltyBooths();
    }

    /// <summary>
    /// Keeps only map entries whose first reward has a positive id and value and whose main id
    /// exists in config. Then it instantiates one top render per kept entry under topTable, wired
    /// to the top scroll view and to both click handlers.
    /// </summary>
    private void CreateRewards()
    {
        itemMap.Clear();

        for (int i = 0; i < mainRewardMap.Count; i++)
        {
            Reward reward = mainRewardMap[i].rewards;
            List<Reward.RewardsValuePair> rewards = reward.GetRewards();

            if (rewards[0].internalID > 0 && rewards[0].value > 0)
            {
                RewardItemData item = new RewardItemData();
                TavernWheelMainInfo tavernWheelMainInfo = ConfigManager.inst.DB_TavernWheelMain.Get(mainRewardMap[i].mainId);
                if (tavernWheelMainInfo != null)
                {
                    item.itemId = rewards[0].internalID;
                    item.count = rewards[0].value;
                    // mainId is the config internalId, which ApplySelectedRewards and the packing
                    // step use to look the config up again.
                    item.mainId = tavernWheelMainInfo.internalId;
                    itemMap.Add(item);
                }
            }
        }
                
        for (int i = 0; i < itemMap.Count; i++)
        {
            GameObject go = GameObject.Instantiate(topTemplate);
            go.transform.parent = topTable.transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            go.SetActive(true);
            // Hands drags on an item to the top scroll view so the list scrolls when dragged from
            // an item.
            go.GetComponent<UIDragScrollView>().scrollView = topScrollView;
            var render = go.GetComponent<RewardItemRender>();

            var data = new RewardItemData();
            data.itemId = itemMap[i].itemId;
            data.count = itemMap[i].count;
            data.mainId = itemMap[i].mainId;
            render.OnItemClickedHandler += OnRewardItemClicked;
            render.OnCheckBoxClickedHandler += OnCheckBoxClicked;
            render.FeedData(data);

            RewardPair rewardPair = new RewardPair();
            rewardPair.internalId = data.itemId;
            rewardPair.value = data.count;
            // Dictionary.Add throws on a repeated key, so mainId values must differ across the
            // kept entries.
            rewardPairMap.Add(data.mainId, rewardPair);

            rewardRenderList.Add(render);
        }
    }

    /// <summary>
    /// Releases the first booth showing this render's item id and count, by the same path as
    /// clicking that booth; if no booth matches, nothing changes.
    /// </summary>
    private void OnCheckBoxClicked(RewardItemRender render)
    {
        if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
        {
            UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED));
            return;
        }

        for (int i = 0; i < boothRenderList.Count; i++)
        {
            if (boothRenderList[i].Data.itemId == render.Data.itemId && boothRenderList[i].Data.itemCount == render.Data.count)
            {
                OnBoothItemClicked(boothRenderList[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Nothing here stops picking a render that is already selected, so one reward can fill several
    /// booths.
    /// </summary>
    private void OnRewardItemClicked(RewardItemRender render)
    {
        if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
        {
            UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED));
            return;
        }

        // Fullness comes from the booths' IsOccupied state, not from selectedCount.
        if (!isBoothPanelFull())
        {
            selectedCount++;
            render.Select = true;
            selectedRewards.Add(render);

            BoothItemData data = new BoothItemData();
            data.itemId = render.Data.itemId;
            data.itemCount = render.Data.count;  

            boothDatas.Add(data);
            // The new booth goes at selectedCount - 1, e.g. the third pick fills booth index 2,
            // which is also the last boothDatas index.
            UpdateBoothItems(selectedCount - 1, data);
            RefreshTabTitles(grade, selectedCount, maxCount);

            // Packing
            if (selectedCount == maxCount)
            {
                // Rebuilt from scratch each time the booths fill, using each pick's config
                // internalId. The Contains check drops repeated picks, so the list can be shorter
                // than maxCount.
                selectedItems.Clear();
                for (int i = 0; i < selectedRewards.Count; i++)
                {
                    long internalID = selectedRewards[i].Data.itemId;
                    long id = selectedRewards[i].Data.mainId;
                    int rewardValue = rewardPairMap[id].value;

                    TavernWheelMainInfo tavernWheelMainInfo = ConfigManager.inst.DB_TavernWheelMain.Get(selectedRewards[i].Data.mainId);
                    if (tavernWheelMainInfo == null)
                        continue;

                    if (!SelectedItems.Contains(tavernWheelMainInfo.internalId))
                    {
                        selectedItems.Add(tavernWheelMainInfo.internalId);
                    }
                }

                // Raised only at the moment the count reaches maxCount, not on later clicks.
                if(OnBoothFullHandler!=null)
                {
                    OnBoothFullHandler(this);
                }
            }
        }
        else
        {
            UIManager.inst.toast.Show(Utils.XLAT(SLOT_FULL));
        }
    }

    /// <summary>
    /// Returns false only while earlier selections were supplied and no booth has been released
    /// since; otherwise it returns true.
    /// </summary>
    private bool ShouldAutoGoTo()
    {
        if (haveSelected != null && !resetRule)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates maxCount empty booths under bottomTable; their number is set at first build.
    /// </summary>
    private void CreateEmpltyBooths()
    {
        for (int i = 0; i < maxCount; i++)
        {
            GameObject go = GameObject.Instantiate(bottomTemplate);
            go.transform.parent = bottomTable.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            var render = go.GetComponent<BoothItemRender>();
            render.OnBoothItemClickedHandler += OnBoothItemClicked;
            render.OnEmptyBoothItemClickedHandler += OnEmptyBoothItemClicked;
            render.FeedData(null);
            boothRenderList.Add(render);
        }
    }

    void ResetBoothItems()
    {
        for (int i = 0; i < boothRenderList.Count; i++)
        {
            boothRenderList[i].FeedData(null);
        }
    }

    /// <summary>
    /// Out-of-range indexes are ignored, so a pick past the last booth draws nothing.
    /// </summary>
    void UpdateBoothItems(int index, BoothItemData data)
    {
        if (index >= 0 && index < boothRenderList.Count)
        {
            boothRenderList[index].FeedData(data);
        }
    }

    /// <summary>
    /// Clears every booth, then redraws boothDatas in order, which packs the remaining picks to the
    /// left after a removal. If there are more entries than booths, all booths stay empty.
    /// </summary>
    void UpdateBoothItems()
    {
        ResetBoothItems();
        if (boothDatas.Count <= boothRenderList.Count)
        {
            for (int i = 0; i < boothDatas.Count; i++)
            {
                boothRenderList[i].FeedData(boothDatas[i]);
            }
        }
    }

    /// <summary>
    /// Empty booths only show a hint toast for 1.5 seconds and change no state.
    /// </summary>
    private void OnEmptyBoothItemClicked(BoothItemRender render)
    {
        UIManager.inst.toast.Show(ScriptLocalization.Get(SELECT_WARNING), null, 1.5f);
    }

    /// <summary>
    /// The count and tab title change first; then the matching pick leaves selectedRewards, and the
    /// booth data is removed and redrawn. resetRule records that a replayed selection was changed.
    /// </summary>
    private void OnBoothItemClicked(BoothItemRender render)
    {
        if (null == render)
        {
            return;
        }

        if (RoulettePayload.Instance.IsRoulettePaused || RoulettePayload.Instance.IsRouletteClose)
        {
            UIManager.inst.toast.Show(Utils.XLAT(ROULETTE_CLOSED));
            return;
        }

        selectedCount--;
        if (haveSelected != null)
        {
            resetRule = true;
        }
        RefreshTabTitles(grade, selectedCount, maxCount);
        RefreshRewardItems(render);
        RefreshBoothItems(render);
    }

    private void RefreshRewardItems(BoothItemRender render)
    {
        // The loop walks backwards so that RemoveAt does not skip entries. Only the last pick with
        // the same item id and count is removed, matching the single booth that is released.
        for (int i = selectedRewards.Count-1; i >= 0; i--)
        {
            if (selectedRewards[i].Data.itemId == render.Data.itemId
                && selectedRewards[i].Data.count == render.Data.itemCount)
            {
                RewardItemRender removed = selectedRewards[i];
                selectedRewards.RemoveAt(i);
                removed.Select = selectedRewards.Contains(removed);
                break;
            }
        }
    }

    /// <summary>
    /// Removes the first boothDatas entry with the booth's item id and count, then redraws all
    /// booths so later picks shift left by one slot.
    /// </summary>
    private void RefreshBoothItems(BoothItemRender render)
    {
        int index = 0;
        for (int i = 0; i < boothDatas.Count; i++)
        {
            if (boothDatas[i].itemId == render.Data.itemId
                 && boothDatas[i].itemCount == render.Data.itemCount)
            {
                index = i;
                break;
            }
        }

        boothDatas.RemoveAt(index);
        UpdateBoothItems();
    }

    /// <summary>
    /// Returns false when no booths exist yet, and true only when each booth reports IsOccupied.
    /// </summary>
    public bool isBoothPanelFull()
    {
        bool fullFlag = true;

        if (boothRenderList.Count == 0)
        {
            fullFlag = false;
        }
        else
        {
            for (int i = 0; i < boothRenderList.Count; i++)
            {
                if (!boothRenderList[i].IsOccupied)
                {
                    fullFlag = false;
                    break;
                }
            }
        }

        return fullFlag;
    }

    /// <summary>
    /// Each render is detached, hidden and unsubscribed before Destroy, so it can raise no click
    /// back into this component while waiting for destruction at the end of the frame.
    /// </summary>
    private void ClearData()
    {
        for (int i = 0; i < rewardRenderList.Count; i++)
        {
            rewardRenderList[i].transform.parent = null;
            rewardRenderList[i].gameObject.SetActive(false);
            rewardRenderList[i].OnItemClickedHandler -= OnRewardItemClicked;
            rewardRenderList[i].OnCheckBoxClickedHandler -= OnCheckBoxClicked;
            UnityEngine.GameObject.Destroy(rewardRenderList[i].gameObject);
        }
        rewardRenderList.Clear();

        for (int i = 0; i < boothRenderList.Count; i++)
        {            
            boothRenderList[i].transform.parent = null;
            boothRenderList[i].gameObject.SetActive(false);
            boothRenderList[i].OnBoothItemClickedHandler -= OnBoothItemClicked;
            boothRenderList[i].OnEmptyBoothItemClickedHandler -= OnEmptyBoothItemClicked;
            UnityEngine.GameObject.Destroy(boothRenderList[i].gameObject);
        }
        boothRenderList.Clear();
    }

    /// <summary>
    /// Only deactivates the object; selections and renders are kept for the next Show.
    /// </summary>
    public void Hide()
    {
        this.gameObject.SetActive(false);
    }
    
    public void Release()
    {
        ClearData();
    }

}
