/*
 * Displays one activation-score reward tier for the callback event. SetData compares the shared
 * callback user's state with the tier to set the claim button, its caption, the claimed marker, an
 * icon tint and a progress label, and fills in a localized title and description. The claim button
 * and the preview popup opened from the icon both lead to OnButtonClaimClicked. That method asks
 * the payload to claim the tier and plays the collect animation.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;

public class PrestigeScoreRewardItem : MonoBehaviour
{
    [SerializeField]
    private UITexture _textureIcon;
    [SerializeField]
    private UILabel _labelScore;
    [SerializeField]
    private UILabel _labelRewardName;
    [SerializeField]
    private UILabel _labelRewardDescription;
    [SerializeField]
    private UIButton _buttonClaim;
    [SerializeField]
    private UILabel _labelClaimCaption;
    [SerializeField]
    private GameObject _rootClaimed;

    private ReturnDailyActiveRewardInfo _rewardInfo;
    private bool _claimed;
   
    public void SetData(ReturnDailyActiveRewardInfo rewardInfo)
    {
        _rewardInfo = rewardInfo;
        GloryCallbackActivityPayload.GloryCallbackUserData user_info = GloryCallbackActivityPayload.Instance.CallbackUser;
        if (user_info == null){
            Logger.Error("call back user data should not be null.");
            return;
        }
        _claimed = user_info.HaveClaimedScoreReward (rewardInfo);

        // The caption and marker follow the claimed flag alone. The button's final enabled state,
        // set below, also requires the tier to be claimable.
        _buttonClaim.isEnabled = !_claimed;
        _labelClaimCaption.text = !_claimed ? I2.Loc.ScriptLocalization.Get("id_uppercase_claim") : I2.Loc.ScriptLocalization.Get("id_uppercase_collected");
        _rootClaimed.SetActive (_claimed);

        bool _canClaim = user_info.CanClaimScoreReward (_rewardInfo);

        if (!_claimed && _canClaim)
            _buttonClaim.isEnabled = true;
        else
            _buttonClaim.isEnabled = false;
               
        if(_canClaim)
        {
            _textureIcon.color = Color.white;
        }
        else
        {
            _textureIcon.color = Color.blue;
        }

        // Progress is capped at the target. E.g. for a 300-point tier, 450 points show 300/300 in
        // the green markup and 120 points show 120/300 in the grey markup.
        long score = user_info.Score;
        if( score >= rewardInfo.score)
        {
            _labelScore.text = string.Format("[00ff00]{0}/{1}[-]", rewardInfo.score, rewardInfo.score);
        }
        else
        {
            _labelScore.text = string.Format("[999999]{0}/{1}[-]", score, rewardInfo.score);
        }

        _labelRewardName.text = I2.Loc.ScriptLocalization.Get("event_activation_rewards_title");
        // Both template arguments receive the tier's score.
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("0", rewardInfo.score.ToString());
        para.Add("1", rewardInfo.score.ToString());
        _labelRewardDescription.text = I2.Loc.ScriptLocalization.GetWithPara("event_return_activation_rewards_reached_status", para);
    }

    /// <summary>
    /// Claims only when the payload's return-rewards flag is set, and otherwise shows a toast for
    /// three seconds. The same gate covers the button and the popup path. The animation plays
    /// without waiting for the server reply.
    /// </summary>
    public void OnButtonClaimClicked()
    {
        Logger.Log ("OnButtonClaimClicked");
        if (!GloryCallbackActivityPayload.Instance.CanClaimReturnRewards)
        {
            UI.UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("exception_4200030"), null, 3f, true);
            return;
        }
        GloryCallbackActivityPayload.Instance.ClaimActiveReward(_rewardInfo.internalId, ()=> {});

        Utils.PlayCollectRewardAnimation(_rewardInfo.rewards.GetRewards());
    } 

    public void OnIconClicked()
    {
        Logger.Log ("OnIconClicked");
        GloryCallbackActivityPayload.GloryCallbackUserData user_info = GloryCallbackActivityPayload.Instance.CallbackUser;
        if (user_info == null){
            Logger.Error("call back user data should not be null.");
            return;
        }
        RewardPreviewPopup.Parameter requestParameter = new RewardPreviewPopup.Parameter();
        requestParameter.Title = I2.Loc.ScriptLocalization.Get("event_prestige_activation_name");
        requestParameter.AllReward = _rewardInfo.rewards.GetRewards();
        requestParameter.ClaimCallbackHandler = OnButtonClaimClicked;

        // Unlike the button state, which is set in SetData, the claimable check here is re-queried
        // at click time. An unclaimable tier shows the points-needed message with the tier's
        // score.
        if(_claimed)
        {
            requestParameter.Reason = "  ";
        }
        else
        {
            if (!user_info.CanClaimScoreReward (_rewardInfo))
            {
                Dictionary<string, string> para = new Dictionary<string, string>();
                para.Add("0", _rewardInfo.score.ToString());
                requestParameter.Reason = I2.Loc.ScriptLocalization.GetWithPara("event_returned_points_needed_description", para);
            }
            else
            {
                requestParameter.Reason = string.Empty;
            }
        }

        UI.UIManager.inst.OpenPopup ("RewardPreviewPopup", requestParameter);
    }
}
