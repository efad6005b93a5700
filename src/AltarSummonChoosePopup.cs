/*
 * Popup where the player picks exactly the required number of altar summon rewards from a pool.
 * OnOpen copies the item id, the callback and any preselected ids, and Init finds the reward pool
 * and the required count. OnShow then rebuilds one pooled tile per reward. Tiles call
 * HandleCheckReachedMax to block extra picks and OnItemCheckChanged to refresh the count label.
 * Confirm copies the selection and passes it to the caller's callback.
 */
using System;
using System.Collections.Generic;
using GameDataAccess.MiscData;
using UI;
using UnityEngine;

public class AltarSummonChoosePopup : Popup
{
    public class Parameter : PopupParameter
    {
        public long itemId;
        public List<long> selectedIds;
        public Action<List<long>> onRewardsChosen;
    }
    
    [SerializeField]
    AltarSummonChooseItemComponent _template;
    
    [SerializeField]
    UIGrid _grid;

    [SerializeField]
    private UILabel _chooseInfo;
    
    private long itemId;
    private List<ConfigAltarSummonRewardInfo> rewardPool;
    private List<AltarSummonChooseItemComponent> items = new List<AltarSummonChooseItemComponent>();
    private GameObjectPool objectPool = new GameObjectPool();
    private int poolSize;
    private int requiredSize;
    
    private System.Action<List<long>> onRewardsChosen;
    
    /// <summary>
    /// Seeded from Parameter.selectedIds and read by IsItemSelected, but every ChosenRewardIds read
    /// clears and refills it. After SetupUI it therefore holds the current selection, which seeds
    /// the next show.
    /// </summary>
    private List<long> tmpSelectedList = new List<long>();

    /// <summary>
    /// A separate copy is given to onRewardsChosen so that later ChosenRewardIds reads don't
    /// rewrite the list the callback received.
    /// </summary>
    private List<long> finalSelectedList = new List<long>();
    public List<long> ChosenRewardIds
    {
        get
        {
            // Rebuilds and returns the shared buffer, so callers that keep the result must copy
            // it.
            tmpSelectedList.Clear();
            for (int i = 0; i < poolSize; i++)
            {
                if (items[i].Selected)
                {
                    tmpSelectedList.Add(items[i].RewardItemId);
                }
            }
            return tmpSelectedList;
        }
    }
    
    /// <summary>
    /// True once the selection count equals requiredSize. Example: with requiredSize 3 and three
    /// tiles on, a click on a fourth tile is refused while unchecking one still works.
    /// </summary>
    public bool HandleCheckReachedMax ()
    {
        if (ChosenRewardIds.Count == requiredSize)
            return true;
        return false;
    }

    private void Init()
    {
        string groupId = AltarSummonHelper.GetGroupId(itemId);
        rewardPool = ConfigManager.inst.DB_ConfigAltarSummonRewardMain.GetRewardPoolByGroupId(groupId);
        // A missing pool gives zero tiles.
        poolSize = rewardPool == null ? 0 : rewardPool.Count;
        requiredSize = AltarSummonHelper.GetRequiredSize(itemId);
        objectPool.Initialize(_template.gameObject, _grid.gameObject);
    }

    public void OnConfirmClicked()
    {
        List<long> selectedItemIds = ChosenRewardIds;
        // A wrong count shows a toast and keeps the popup open.
        if (selectedItemIds.Count != requiredSize)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_summon_rewards_altar_rewards_select_tip"));
            return;
        }
        // Without a callback nothing is sent and the popup stays open.
        if (onRewardsChosen != null)
        {
            finalSelectedList.Clear();
            for (int i = 0, count = selectedItemIds.Count; i < count; i++)
            {
                finalSelectedList.Add(selectedItemIds[i]);
            }
            onRewardsChosen(finalSelectedList);
            UIManager.inst.ClosePopup(ID);
        }
    }

    public void OnCloseButtonClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void SetupUI()
    {
        // Returns the tiles from an earlier show to the pool before building new ones.
        ResetItems();

        for (int i = 0; i < poolSize; i++)
        {
            GameObject itemGo = objectPool.AddChild(_grid.gameObject);
            itemGo.SetActive(true);
            
            AltarSummonChooseItemComponent component = itemGo.GetComponent<AltarSummonChooseItemComponent>();
            // The preselection is applied before the callbacks are wired, so no limit check or
            // label update runs for each tile. The label is refreshed once after the loop.
            component.Selected = IsItemSelected(rewardPool[i].internalId);
            component.OnItemCheckChanged = OnItemCheckChanged;
            component.CheckReachedMaxFunc = HandleCheckReachedMax;
            component.FeedData(new AltarSummonChooseItemComponentData()
            {
                altarSummonRewardId = rewardPool[i].internalId
            });
            
            items.Add(component);
        }
        _grid.Reposition();
        UpdateSelectedLabel();
    }
    
    private bool IsItemSelected(long rewardId)
    {
        if (tmpSelectedList == null || tmpSelectedList.Count == 0)
        {
            return false;
        }
        for (int i = 0, count = tmpSelectedList.Count; i < count; i++)
        {
            if (tmpSelectedList[i] == rewardId)
            {
                return true;
            }
        }
        return false;
    }
    
    private void ResetItems()
    {
        for (int i = 0, count = items.Count; i < count; i++)
        {
            objectPool.Release(items[i].gameObject);
        }
        items.Clear();
    }

    private void OnItemCheckChanged()
    {
        UpdateSelectedLabel();
    }

    private void UpdateSelectedLabel()
    {
        int count = ChosenRewardIds.Count;
        if (count < requiredSize)
        {
            // Below the target the count is wrapped in red colour markup, so 2 of 3 shows 2/3 in
            // red. At or above the target it is plain.
            _chooseInfo.text = string.Format("{0}: [ff0000]{1}/{2}[-]", Utils.XLAT("summon_rewards_altar_selected_num"), count, requiredSize);
        }
        else
        {
            _chooseInfo.text = string.Format("{0}: {1}/{2}", Utils.XLAT("summon_rewards_altar_selected_num"), count, requiredSize);
        }

    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        itemId = (orgParam as Parameter).itemId;
        onRewardsChosen = (orgParam as Parameter).onRewardsChosen;
        List<long> selectedId = (orgParam as Parameter).selectedIds;
        // A null selectedIds keeps whatever tmpSelectedList already held.
        if (selectedId != null)
        {
            tmpSelectedList.Clear();
            for (int i = 0, count = selectedId.Count; i < count; i++)
            {
                tmpSelectedList.Add(selectedId[i]);
            }
        }
        Init();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Tiles are rebuilt on every show, seeded from tmpSelectedList.
        SetupUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }
}
