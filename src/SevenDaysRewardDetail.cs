/*
 * Shows the daily reward for one seven-day day: pooled item icons in a table, a status label and a
 * claim button. SetData rebuilds only for a new day: Clear unsubscribes and releases the old
 * items, RefreshItems adds one item per reward, UpdateSrtatus sets the button, label and grey
 * state, and the data-change handler is added back. OnGetReward sends the claim request and plays
 * the reward animation.
 */
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;
public class SevenDaysRewardDetail : MonoBehaviour
{
   
    public UIButton rewardbt;
    public UITable tabel;
    private bool _init = false;
    GameObjectPool pool = new GameObjectPool();
    private long _day;
    public GameObject statusGo;
    public UILabel label;
    List<SevenDaysRewardItemRenderer> _items = new List<SevenDaysRewardItemRenderer>();
    public SevenDaysRewardItemRenderer itemPrefab;
    public GameObject itemRoot;
    public GameObject grayObject;

    public void SetData(long day)
    {
        // Dispose sets _day to 0, so the first call after it rebuilds.
        if (_day == day)
        {
            return;
        }
        _day = day;
        Clear();
        RefreshItems();
        UpdateSrtatus();
        AddEventHandler();
    }

    SevenDaysRewardItemRenderer GetItem()
    {
        if (!_init)
        {
            _init = true;
            // The pool is set up on first use, and again after Dispose clears _init.
            pool.Initialize(itemPrefab.gameObject,itemRoot);
        }

        GameObject obj = pool.AddChild(tabel.gameObject);
        SevenDaysRewardItemRenderer item = obj.GetComponent<SevenDaysRewardItemRenderer>();
        NGUITools.SetActive(obj, true);
        return item;
    }

    void RefreshItems()
    {
        SevenDayRewardInfo rewardInfo = ConfigManager.inst.DB_SevenDayRewards.GetRewardInfo(_day);
        // A day with no configured rewards shows no items.
        if(rewardInfo.Rewards==null)
        {
            return;
        }
        List<Reward.RewardsValuePair> list = rewardInfo.Rewards.GetRewards();
        for (int i = 0; i < list.Count; i++)
        {
            Reward.RewardsValuePair itemData = list[i];
            // Entries with a zero or negative id or amount are skipped, here and in OnGetReward
            // alike.
            if (itemData.internalID > 0 && itemData.value > 0)
            {
                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemData.internalID);
                SevenDaysRewardItemRenderer item = GetItem();
                item.SetData(itemData.internalID, itemData.value);
                _items.Add(item);
            }
        }
        tabel.Reposition();
    }

    void AddEventHandler()
    {
        DBManager.inst.DB_SevenDays.onDataChanged += OnDataChange;
    }

    void RemoveEventHandler()
    {
        DBManager.inst.DB_SevenDays.onDataChanged -= OnDataChange;
    }

    void OnDataChange(long configId)
    {
        UpdateSrtatus();
    }

    /// <summary>
    /// With no record for the day, the label shows a red 'not started' and no button. When expired,
    /// the label reads expired, no button shows, and items are greyed unless the reward was
    /// claimed. While active, items look normal, the button shows once the day is finished, and the
    /// label reads claimed after claiming.
    /// </summary>
    void UpdateSrtatus()
    {
        DB.SevenDaysData sevenDaysData = DBManager.inst.DB_SevenDays.GetSevenDaysData(_day);
        bool finish = false;
        string statusKey = "event_7_days_sale_not_started";
        Color _color = Color.red;
        if (sevenDaysData != null)
        {
            if (sevenDaysData.IsExpired)
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    if(!sevenDaysData.IsClaim)
                    {
                        _items[i].Expired();
                    }
                    else
                    {
                        _items[i].Normal();
                    }
                }
                statusKey = "id_expired";
                finish = false;
            }
            else
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    _items[i].Normal();
                }
                finish = sevenDaysData.IsFinish;

                if (sevenDaysData.IsClaim)
                {
                    statusKey = "id_claimed";
                }
            }
        }
        NGUITools.SetActive(rewardbt.gameObject, finish);
        NGUITools.SetActive(statusGo, !finish);
        label.color = _color;
        label.text = ScriptLocalization.Get(statusKey, true);
    }

    public void OnGetReward()
    {
        // No reply callback is passed, so the animation below starts right after the request is
        // sent.
        RequestManager.inst.SendRequest("sevenDays:welfare",Utils.Hash
                                        ("uid",PlayerData.inst.uid),null);
        SevenDayRewardInfo rewardInfo = ConfigManager.inst.DB_SevenDayRewards.GetRewardInfo(_day);
        if (rewardInfo.Rewards == null)
        {
            return;
        }
        List<Reward.RewardsValuePair> list = rewardInfo.Rewards.GetRewards();
        // The animator's list is cleared first so that only this day's rewards play.
        RewardsCollectionAnimator.Instance.Clear();
        for (int i = 0; i < list.Count; i++)
        {
            Reward.RewardsValuePair itemData = list[i];
            if (itemData.internalID > 0 && itemData.value > 0)
            {
                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemData.internalID);
                RewardsCollectionAnimator.Instance.items.Add(new ItemRewardInfo.Data(){count = itemData.value,icon = info.ImagePath});
            }
        }
        RewardsCollectionAnimator.Instance.CollectItems(true);
    }

    void Clear()
    {
        // Clear also unsubscribes, so the AddEventHandler call in SetData leaves a single handler.
        RemoveEventHandler();
        for (int i = 0; i < _items.Count; i++)
        {
            pool.Release(_items[i].gameObject);
        }
        _items.Clear();
    }

    public void Dispose()
    {
        Clear();
        _init = false;
        _day = 0;
    }
}
