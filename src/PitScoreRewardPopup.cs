using System.Collections;
using System.Collections.Generic;
using System.Text;
using UI;
using UnityEngine;

/// <summary>
/// The abyss (pit exploration) score rewards: the player's collected score and each reward tier
/// with the score it needs, its items and whether it is claimed, reached or not yet reached. The
/// claim button takes the lowest tier reached and not claimed (Abyss:claimRewards), then reloads
/// the event data.
/// </summary>
public class PitScoreRewardPopup : Popup
{
    public UILabel scoreLabel;
    public UIScrollView scrollView;
    public UIGrid grid;
    /// <summary>One reward tier; the template stays hidden and is cloned.</summary>
    public UILabel tierTemplate;
    public UIButton claimBtn;

    private readonly List<GameObject> _rows = new List<GameObject>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        tierTemplate.gameObject.SetActive(false);
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRows();
    }

    List<AbyssCollectRewardInfo> SortedTiers()
    {
        List<AbyssCollectRewardInfo> tiers = new List<AbyssCollectRewardInfo>(ConfigManager.inst.DB_AbyssCollectReward.AllCollectRewardInfo);
        tiers.Sort((a, b) => a.NumReq.CompareTo(b.NumReq));
        return tiers;
    }

    /// <summary>The lowest tier the score reaches that is not claimed yet, or null.</summary>
    AbyssCollectRewardInfo NextClaimable()
    {
        PitActivityData activity = PitExplorePayload.Instance.ActivityData;
        foreach (AbyssCollectRewardInfo tier in SortedTiers())
        {
            if (activity.CurrentScore >= tier.NumReq && !activity.AllClaimedScoreReward.Contains(tier.internalId))
            {
                return tier;
            }
        }
        return null;
    }

    void UpdateUI()
    {
        ClearRows();
        PitActivityData activity = PitExplorePayload.Instance.ActivityData;
        scoreLabel.text = Utils.FormatThousands(activity.CurrentScore.ToString());

        foreach (AbyssCollectRewardInfo tier in SortedTiers())
        {
            StringBuilder text = new StringBuilder();
            text.Append(Utils.FormatThousands(tier.NumReq.ToString())).Append(':');
            if (tier.Rewards != null)
            {
                foreach (Reward.RewardsValuePair reward in tier.Rewards.GetRewards())
                {
                    ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(reward.internalID);
                    text.Append(' ').Append(item != null ? item.LocName : reward.internalID.ToString()).Append(" x").Append(reward.value);
                }
            }
            string state = activity.AllClaimedScoreReward.Contains(tier.internalId) ? "id_claimed"
                : activity.CurrentScore >= tier.NumReq ? "id_can_claim" : "id_not_reached";
            text.Append("  ").Append(Utils.XLAT(state));

            GameObject go = NGUITools.AddChild(grid.gameObject, tierTemplate.gameObject);
            go.SetActive(true);
            go.GetComponent<UILabel>().text = text.ToString();
            _rows.Add(go);
        }
        claimBtn.isEnabled = NextClaimable() != null;

        grid.repositionNow = true;
        grid.Reposition();
        scrollView.ResetPosition();
    }

    void ClearRows()
    {
        for (int i = 0; i < _rows.Count; i++)
        {
            _rows[i].SetActive(false);
            Destroy(_rows[i]);
        }
        _rows.Clear();
    }

    public void OnClaimBtnClicked()
    {
        AbyssCollectRewardInfo tier = NextClaimable();
        if (tier == null)
        {
            return;
        }
        claimBtn.isEnabled = false;
        Hashtable postData = new Hashtable();
        postData["id"] = tier.internalId;
        MessageHub.inst.GetPortByAction("Abyss:claimRewards").SendRequest(postData, (bool ret, object data) =>
        {
            // The claimed list and score come with the event data.
            MessageHub.inst.GetPortByAction("Abyss:getActivityInfo").SendRequest(null, (bool loaded, object info) =>
            {
                if (loaded)
                {
                    PitExplorePayload.Instance.Decode(info as Hashtable);
                }
                if (!_state.isStatesInvalid)
                {
                    UpdateUI();
                }
            }, true);
        }, true);
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
