/*
 * Shows one seven-day quest: its reward item and count, its description, and a status line with a
 * claim button. CheckStatus turns the quest's server record into the status text, colour, buttons
 * and grey state. SetData loads the config and then calls CheckStatus, and matching data-change
 * events and a successful claim call it again. OnClaim sends the collect request, and ClaimHandler
 * plays the reward animation for the quest's item.
 */
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class SevenDaysQuestRenderer:MonoBehaviour
{
    private long _questId;
    public ItemIconRenderer itemRender;
    public UILabel count;
    public UILabel desc;
    public GameObject expired;
    public UILabel status;
    public GameObject statusGo;
    public UIButton claimBt;
    public GameObject gayGame;
    public GameObject finishGo;
    /// <summary>
    /// Set in OnDestroy so that a claim reply arriving after the row is destroyed does nothing.
    /// </summary>
    bool _destroy;

    void OnDestroy()
    {
        _destroy = true;
    }

    public void SetData(long configId)
    {
        // When the same quest is set again, as when a pooled row is reused for it, only the status
        // is refreshed.
        if (_questId==configId)
        {
            CheckStatus();
            return;
        }
        _questId = configId;
        SevenDayQuestInfo info = ConfigManager.inst.SevenDayQuests.GetData(configId);
        ItemStaticInfo itemData = ConfigManager.inst.DB_Items.GetItem(info.ItemId);
        if (info != null&&itemData!=null)
        {
            itemRender.SetData(info.ItemId,string.Empty,false);
            count.text = info.ItemCount.ToString();
            desc.text = info.LocalDesc;
        }
        CheckStatus();
    }

    void OnEnable()
    {
        AddEventHandler();
    }

    void OnDisable()
    {
        RemoveEventHandler();
    }

    void AddEventHandler()
    {
        // Removing first keeps the handler from being added twice when OnEnable runs again.
        RemoveEventHandler();
        DBManager.inst.DB_SevenQuests.onDataChanged+=OnDataChange;
    }

    void RemoveEventHandler()
    {
        if (GameEngine.IsAvailable)
        {
            DBManager.inst.DB_SevenQuests.onDataChanged-=OnDataChange;   
        }
    }

    void OnDataChange(long questId)
    {
        // The event carries an id, and only the quest with that id refreshes.
        if (_questId==questId)
        {
            CheckStatus();
        }
    }

    void Clear()
    {

    }

    public void OnClaim()
    {
        RequestManager.inst.SendRequest("sevenDays:collectReward",Utils.Hash
                                    ("uid",PlayerData.inst.uid,
                                     "quest_id",_questId),ClaimHandler);
    }

    void ClaimHandler(bool success,object result)
    {
        if (success&&!_destroy)
        {
            CheckStatus();
            SevenDayQuestInfo info = ConfigManager.inst.SevenDayQuests.GetData(_questId);
            ItemStaticInfo itemData = ConfigManager.inst.DB_Items.GetItem(info.ItemId);
            // The animator's list is cleared so that only this quest's reward plays.
            RewardsCollectionAnimator.Instance.Clear();
            ItemRewardInfo.Data d = new ItemRewardInfo.Data();
            d.count = info.ItemCount;
            d.icon = itemData.ImagePath;
            RewardsCollectionAnimator.Instance.items.Add(d);
            RewardsCollectionAnimator.Instance.CollectItems(true);
        }
    }

    private DB.SevenQuestData Data
    {
        get
        {
            DB.SevenQuestData data = DBManager.inst.DB_SevenQuests.GetSevenQuestData(_questId);
            return data;
        }
    }

    private void CheckStatus()
    {
        SevenQuestData sevenQuestData = DBManager.inst.DB_SevenQuests.GetSevenQuestData(_questId);
        string statusKey = "event_7_days_quest_not_started";
        Color _color = Color.green;
        bool expired = false;
        bool getNum = false;
        bool finish = false;
        // With no server record yet, the row shows a red 'not started' and no claim button.
        if (sevenQuestData == null)
        {
            _color = Color.red;
            statusKey = "event_7_days_quest_not_started";
        }
        else
        {
            finish = sevenQuestData.IsFinish;
            getNum = sevenQuestData.IsClaim;
            if (!sevenQuestData.IsExpired)
            {
                long status = sevenQuestData.Status;
                // Status 0 is incomplete, 1 is completed and claimable, and 2 is claimed. Any
                // other value keeps the 'not started' text, with finish taken from IsFinish.
                switch (status)
                {
                    case 0:
                        statusKey = "event_7_days_quest_incomplete";
                        break;
                    case 1:
                        statusKey = "id_completed";
                        finish = true;
                        break;
                    case 2:
                        statusKey = "event_7_days_quest_claimed";
                        getNum = true;
                        break;
                }
            }
            else
            {
                // After expiry the row turns red and grey, except that status 1 stays ungreyed and
                // status 2 stays ungreyed and reads claimed.
                statusKey = "id_expired";
                _color = Color.red;
                expired = true;
                if (sevenQuestData.Status == 1)
                {
                    expired = false;
                }
                if (sevenQuestData.Status == 2)
                {
                    statusKey = "event_7_days_quest_claimed";
                    expired = false;
                }
            }
        }
        status.color = _color;
        status.text = ScriptLocalization.Get(statusKey, true);
        // The claim button and the finish marker show together, and the status line shows only
        // when they are hidden.
        NGUITools.SetActive(claimBt.gameObject, finish);
        NGUITools.SetActive(finishGo,finish);
        NGUITools.SetActive(statusGo, !finish);
        if (expired)
        {
            GreyUtility.Grey(gayGame);
        }
        else
        {
            GreyUtility.Normal(gayGame);
        }
    }
}
