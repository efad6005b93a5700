/*
 * One row of the score reward list: the score needed, the reward items as icons, and one of three
 * markers for not reached, claimable and already claimed. The score and claimed list come from a
 * past round's history when the war is not running and a round is given; otherwise they come from
 * the live alliance war data. Claiming posts to the server, plays the reward collection animation,
 * raises OnUserScoreClaimed and calls SetData again so the row redraws with the new claimed state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AllianceWarScoreRewardItem : MonoBehaviour
{
    /// <summary>
    /// Raised after a successful claim of either kind, before the animation starts.
    /// </summary>
    public event System.Action OnUserScoreClaimed;

    [SerializeField]
    UILabel _labelScoreRequirement;
    [SerializeField]
    UIGrid _rewardItemContainer;
    [SerializeField]
    GameObject _rootCompleted;
    [SerializeField]
    GameObject _rootUncompleted;
    [SerializeField]
    GameObject _rootCollected;
    [SerializeField]
    Icon _iconTemplate;

    AllianceWarScoreRewardInfo _rewardInfo;
    RoundData _roundData;
    bool _warRuning;

    readonly System.Collections.Generic.List<Icon> _allIcon = new System.Collections.Generic.List<Icon>();

    /// <summary>
    /// Example: with _warRuning false and a round set, the score from that round's history is used.
    /// In every other case, including a running war with a round, the live alliance war score is
    /// used.
    /// </summary>
    long UserScore
    {
        get
        {
            if (!_warRuning && _roundData != null)
            {
                return PeakednessBattlePayload.Instance.GetHistoryScore(_roundData.Key);
            }
            else
            {
                return AllianceWarPayload.Instance.UserScore;
            }
        }
    }

    List<string> CliamedRewardList
    {
        get
        {
            if (!_warRuning && _roundData != null)
            {
                return PeakednessBattlePayload.Instance.GetHistoryUserReward(_roundData.Key);
            }
            else
            {
                return AllianceWarPayload.Instance.CliamedRewardList;
            }
        }
    }

    /// <summary>
    /// Copies are parented with worldPositionStays false so they keep the template's local layout
    /// inside the grid. Each copy is tracked for DestroyAllIcon.
    /// </summary>
    Icon CreateIcon()
    {
        GameObject obj = UnityEngine.Object.Instantiate(_iconTemplate.gameObject);
        obj.transform.SetParent(_rewardItemContainer.transform, false);
        obj.SetActive(true);

        Icon icon = obj.GetComponent<Icon>();
        _allIcon.Add(icon);

        return icon;
    }

    void DestroyAllIcon()
    {
        foreach (var icon in _allIcon)
        {
            // Unity's bool conversion is false for an icon that was already destroyed, so those
            // are skipped.
            if (icon)
            {
                icon.transform.SetParent(null);
                UnityEngine.Object.Destroy(icon.gameObject);
            }
        }
        _allIcon.Clear();
    }

    void OnIconClick(Icon icon)
    {
        IconData data = icon.data as IconData;
        if(data != null && data.Data != null)
        {
            // The icon's payload holds the item's internal id, set in SetData, which selects the
            // tooltip.
            long internalId = (long)data.Data;

            Utils.ShowItemTip(internalId, icon.mBorder);
        }
    }

    void OnIconPress(Icon icon)
    {
        IconData data = icon.data as IconData;
        if (data != null && data.Data != null)
        {
            long internalId = (long)data.Data;

            // A press shows the tooltip after a delay; OnIconRelease stops it.
            Utils.DelayShowTip(internalId, icon.mBorder);
        }
    }

    void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }

    /// <summary>
    /// All three markers are hidden first so that exactly one ends up shown by SetData.
    /// </summary>
    void Reset()
    {
        _rootCollected.gameObject.SetActive(false);
        _rootUncompleted.gameObject.SetActive(false);
        _rootCompleted.gameObject.SetActive(false);
    }

    public void SetData(AllianceWarScoreRewardInfo rewardInfo, RoundData roundData = null, bool warRuning = true)
    {
        _roundData = roundData;
        _warRuning = warRuning;

        Reset();
        _rewardInfo = rewardInfo;
        _labelScoreRequirement.text = rewardInfo.ScoreReq.ToString();
        // Icons from an earlier call are destroyed so a redraw after a claim doesn't duplicate the
        // rewards.
        DestroyAllIcon();

        foreach (var reward in _rewardInfo.Rewards.GetRewards())
        {
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(reward.internalID);
            // Each icon shows the item image with its amount as text and carries the internal id
            // for tooltips.
            IconData iconData = new IconData(itemInfo.ImagePath, reward.value.ToString())
            {
                Data = reward.internalID,
            };
            Icon icon = CreateIcon();
            icon.OnIconClickDelegate = OnIconClick;
            icon.OnIconPressDelegate = OnIconPress;
            icon.OnIconRelaseDelegate = OnIconRelease;
            icon.StopAutoFillName();
            icon.FeedData(iconData);
        }

        // Example: with a requirement of 500 and a score of 620, the claimed marker shows if this
        // reward's ID is in the claimed list, and the claimable marker otherwise. A score of 480
        // shows the not-reached marker whatever the list holds.
        if (UserScore >= rewardInfo.ScoreReq)
        {
            if (CliamedRewardList.Contains(rewardInfo.ID))
            {
                _rootCollected.gameObject.SetActive(true);
            }
            else
            {
                _rootCompleted.gameObject.SetActive(true);
            }
        }
        else
        {
            _rootUncompleted.gameObject.SetActive(true);
        }
        // Repositioned after the icons are created so the grid lays out the new set.
        _rewardItemContainer.Reposition();
    }

    /// <summary>
    /// 领取实力评分奖励
    /// </summary>
    public void OnButtonCollectClicked()
    {
        Debug.Log("OnButtonCollectClicked");
        
        // 群英谱
        if (!_warRuning && _roundData != null)
        {
            CollectPeakednessBattleReward();
        }
        // 同盟战
        else
        {
            CollectAllainceWarReward();
        }

        
    }

    protected void CollectAllainceWarReward()
    {
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        // The server is told which reward to claim by its ID.
        postData.Add("reward_id", _rewardInfo.ID);
        string rewardId = _rewardInfo.ID;
        RequestManager.inst.SendRequest("AC:gainScoreReward", postData, (bool result, object data) =>
        {
            if (!result)
                return;

            Hashtable hash = data as Hashtable;
            if (hash == null)
                return;

            // The reply's received list replaces the local claimed list entirely. Each ID is
            // converted to a string so that Contains in SetData can match it.
            if (hash.ContainsKey("received") && hash["received"] != null)
            {
                ArrayList received = hash["received"] as ArrayList;
                AllianceWarPayload.Instance.CliamedRewardList.Clear();
                foreach (var item in received)
                {
                    AllianceWarPayload.Instance.CliamedRewardList.Add(item.ToString());
                }
            }

            if(this.OnUserScoreClaimed != null)
            {
                this.OnUserScoreClaimed();
            }

            // The animator's queue is cleared and refilled with one entry per reward item, holding
            // its image and amount, before CollectItems plays it.
            RewardsCollectionAnimator.Instance.Clear();
            List<Reward.RewardsValuePair> rewards = _rewardInfo.Rewards.GetRewards();
            for (int i = 0; i < rewards.Count; i++)
            {
                var ownpair = rewards[i];

                ItemStaticInfo staticInfo = ConfigManager.inst.DB_Items.GetItem(ownpair.internalID);

                ItemRewardInfo.Data data1 = new ItemRewardInfo.Data()
                {
                    icon = staticInfo.ImagePath,
                    count = ownpair.value
                };
                RewardsCollectionAnimator.Instance.items.Add(data1);
            }
            RewardsCollectionAnimator.Instance.CollectItems(false);

            // Redraws with the same inputs; the reward now counts as claimed if the server listed
            // it.
            SetData(_rewardInfo, _roundData, _warRuning);

        }, true);
    }

    protected void CollectPeakednessBattleReward()
    {
        // The claim goes through the round's payload using the round key. On failure nothing here
        // changes.
        PeakednessBattlePayload.Instance.SendReceiveScoreRewardRequest(_roundData.Key, _rewardInfo,
            (result) =>
            {
                if (!result)
                    return;
                if (this.OnUserScoreClaimed != null)
                {
                    this.OnUserScoreClaimed();
                }

                RewardsCollectionAnimator.Instance.Clear();
                List<Reward.RewardsValuePair> rewards = _rewardInfo.Rewards.GetRewards();
                for (int i = 0; i < rewards.Count; i++)
                {
                    var ownpair = rewards[i];

                    ItemStaticInfo staticInfo = ConfigManager.inst.DB_Items.GetItem(ownpair.internalID);

                    ItemRewardInfo.Data data1 = new ItemRewardInfo.Data()
                    {
                        icon = staticInfo.ImagePath,
                        count = ownpair.value
                    };
                    RewardsCollectionAnimator.Instance.items.Add(data1);
                }
                RewardsCollectionAnimator.Instance.CollectItems(false);

                // Redrawn the same way; whether it shows as claimed depends on the payload's
                // history claimed list.
                SetData(_rewardInfo, _roundData, _warRuning);
            });
    }
}
