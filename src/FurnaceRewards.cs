/*
 * Gathers the player's chosen item counts for the cauldron, shows the reward those choices add up
 * to, and sends the smelting request. Add stores each chosen count in item2count and rebuilds the
 * matching FurnaceReward row in totals, which is keyed by reward item id. Submitting runs
 * OnSelter, a confirmation warning, StartPlayEffectB, the tween callback OnCompleteHandler,
 * OnCommmit and finally OnCallBack. On success OnCallBack plays the reward collection and resets
 * all counts.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
public class FurnaceRewards : MonoBehaviour
{
    public UIGrid grid;
    public UIScrollView scroll;
    public FurnaceReward itemPrefab;
    public GameObject effectA;
    public GameObject effectB;
    /// <summary>
    /// Invoked after a successful smelt, before the reward collection animation is queued.
    /// </summary>
    public System.Action OnSelterDelegate;
    /// <summary>
    /// Handed to each reward row in Add, so the row can report a removal to whoever owns this
    /// component.
    /// </summary>
    public System.Action<long> OnItemUnSelected;
    public UIButton selterBt;

    /// <summary>
    /// Reward rows keyed by reward item id, one row per distinct reward, created on demand by
    /// GetItem.
    /// </summary>
    private Dictionary<long, FurnaceReward> totals = new Dictionary<long, FurnaceReward>();
    /// <summary>
    /// Chosen counts keyed by the chosen item id, not the reward id; entries set to zero stay as
    /// keys but count as not chosen.
    /// </summary>
    private Dictionary<long, long> item2count = new Dictionary<long, long>();
    /// <summary>
    /// Set in OnDestroy so the delayed confirm and tween callbacks return early once this object is
    /// gone.
    /// </summary>
    private bool _isDestroy = false;

    // Use this for initialization
    void Start()
    {
        CheckButton();
    }

    public void Dispose()
    {
        // Rows whose objects were already destroyed compare equal to null in Unity and are
        // skipped.
        foreach (var reward in totals.Values)
        {
            if (reward != null)
            {
                reward.Dispose();
            }
        }
        totals.Clear();
    }

    public void OnSelter()
    {
        string description = ScriptLocalization.Get("exchange_magic_store_cauldron_process_confirm_description", true);
        string title = ScriptLocalization.Get("exchange_magic_store_cauldron_process_confirm_title", true);
        // StartPlayEffectB runs only from the confirmation button, so nothing is sent without
        // confirming.
        Utils.ShowWarning(description, ChooseConfirmationBox.ButtonState.BS_Always, StartPlayEffectB, title);
    }

    public void CheckButton()
    {
        // The submit button is enabled only if some count is above zero: counts {7: 0, 9: 2}
        // enable it, while {7: 0} does not.
        bool anyChosen = false;
        foreach (long key in item2count.Keys)
        {
            if (item2count[key] > 0)
            {
                anyChosen = true;
            }
        }
        selterBt.isEnabled = anyChosen;
    }

    private void OnCommmit()
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        Hashtable source = new Hashtable();
        // Only positive counts go into the goods table, keyed by item id; if none remain, no
        // request is sent at all.
        foreach (long key in item2count.Keys)
        {
            if (item2count[key] > 0)
            {
                source.Add(key, item2count[key]);
            }
        }
        if (source.Count > 0)
        {
            postData.Add("goods", source);
            RequestManager.inst.SendRequest("magicStore:smeltingGoods", postData, OnCallBack);
        }
    }

    void OnDestroy()
    {
        _isDestroy = true;
    }

    private void StartPlayEffectB()
    {
        if (_isDestroy)
        {
            return;
        }
        // Disabling the button at once stops a second submit while the effect plays.
        selterBt.isEnabled = false;
        NGUITools.SetActive(effectA, true);
        Hashtable args = new Hashtable();
        args.Add("x", -1.549f);
        args.Add("z", 0.437f);
        args.Add("time", 0.5f);
        args.Add("easetype", "Linear");
        args.Add("isLocal", true);
        args.Add("delay", 0.2f);
        // iTween calls OnCompleteHandler by name on this object when the 0.5 s move ends after its
        // 0.2 s delay, so renaming that method would stop the commit.
        args.Add("oncompletetarget", gameObject);
        args.Add("oncomplete", "OnCompleteHandler");
        NGUITools.SetActive(effectB, true);
        iTween.MoveTo(effectB, args);
    }

    public void OnCompleteHandler()
    {
        if (_isDestroy)
        {
            return;
        }
        // Putting effectB back at its local origin lets the next tween start from the same place.
        effectB.transform.localPosition = Vector3.zero;
        NGUITools.SetActive(effectB, false);
        NGUITools.SetActive(effectA, false);
        OnCommmit();
    }

    private void OnCallBack(bool success, object result)
    {
        if (success)
        {
            if (OnSelterDelegate != null)
            {
                OnSelterDelegate();
            }
            RewardsCollectionAnimator.Instance.Clear();
            // Each row with a positive count becomes one entry in the collection animation, shown
            // with that item's configured image.
            foreach (var reward in totals.Values)
            {
                if (reward.rewardCount > 0)
                {
                    ItemRewardInfo.Data data = new ItemRewardInfo.Data();
                    ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(reward.rewardItemId);
                    data.count = reward.rewardCount;
                    data.icon = item.ImagePath;
                    RewardsCollectionAnimator.Instance.items.Add(data);
                }
            }
            RewardsCollectionAnimator.Instance.CollectItems();
            AudioManager.Instance.PlaySound("sfx_alliance_altar_cast_spell", false);
            // Empties the chosen counts and zeroes every row once the animation has been queued.
            Clear();
        }
    }

    private void Clear()
    {
        item2count.Clear();
        foreach (var reward in totals.Values)
        {
            reward.Refresh(0);
        }
    }

    public void Add(long rewardItemId, long itemId, long count)
    {
        // Fetching the row first also creates it under the grid on the first add for this reward.
        FurnaceReward item = GetItem(rewardItemId);
        item2count[itemId] = count;
        long value = 0;
        // The total is rebuilt from scratch on every call: with items 10 and 11 both mapped to
        // reward 500 and counts 3 and 2, value is GetRewardCount(10, 3) plus GetRewardCount(11,
        // 2); items mapped to other rewards are skipped.
        foreach (long key in item2count.Keys)
        {
            MagicSelterInfo dataByDisbandItemId = ConfigManager.inst.DB_MagicSelter.GetDataByDisbandItemId(key);
            if (dataByDisbandItemId.RewardItemId == rewardItemId)
            {
                value += ConfigManager.inst.DB_MagicSelter.GetRewardCount(key, item2count[key]);
            }
        }
        item.SetData(rewardItemId, value);
        item.OnItemUnSelected = OnItemUnSelected;
        // Repositioning the grid and resetting the scroll view lays out newly created rows and
        // brings them into view.
        grid.Reposition();
        scroll.ResetPosition();
        CheckButton();
    }

    private FurnaceReward GetItem(long itemId)
    {
        FurnaceReward item = null;
        if (!totals.ContainsKey(itemId))
        {
            GameObject go = NGUITools.AddChild(grid.gameObject, itemPrefab.gameObject);
            item = go.GetComponent<FurnaceReward>();
            totals.Add(itemId, item);
        }
        else
        {
            item = totals[itemId];
        }
        return item;
    }
}
