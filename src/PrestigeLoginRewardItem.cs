/*
 * Displays one day of the callback login rewards. SetData reads the shared callback user to decide
 * whether the day is already claimed and whether it can be claimed, then sets the day title, the
 * claimed marker and an icon tint. Clicking opens a reward preview popup whose reason text depends
 * on those two flags. The popup's claim action calls OnClaimCallback, which asks the payload to
 * claim the day and plays the collect animation.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;

public class PrestigeLoginRewardItem : MonoBehaviour
{
    [SerializeField]
    private UITexture _textureIcon;
    [SerializeField]
    private GameObject _rootClaimed;
    [SerializeField]
    private UILabel _labelTitle;

    private bool _claimed;
    private bool _canClaim;

    private ReturnLoginRewardInfo _rewardInfo;
   
    public void SetData(ReturnLoginRewardInfo rewardInfo)
    {
        _rewardInfo = rewardInfo;
        GloryCallbackActivityPayload.GloryCallbackUserData user_info = GloryCallbackActivityPayload.Instance.CallbackUser;
        // With no callback user this returns before the title, marker or flags are set, so the
        // flags keep their earlier values.
        if (user_info == null){
            Logger.Error("call back user data should not be null.");
            return;
        }
        _claimed = user_info.HaveClaimedLoginReward (rewardInfo);

        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("0", _rewardInfo.day.ToString());
        _labelTitle.text = I2.Loc.ScriptLocalization.GetWithPara("event_return_day_status", para);

        _rootClaimed.SetActive (_claimed);

        _canClaim = user_info.CanClaimLoginReward (_rewardInfo);
        if(_canClaim)
        {
            // Claimable days keep the normal white tint; all others are tinted blue.
            _textureIcon.color = Color.white;
        }
        else
        {
            _textureIcon.color = Color.blue;
        }
    }

    public void OnClicked()
    {
        Logger.Log ("OnClicked");
        GloryCallbackActivityPayload.GloryCallbackUserData user_info = GloryCallbackActivityPayload.Instance.CallbackUser;
        if (user_info == null){
            Logger.Error("call back user data should not be null.");
            return;
        }
        RewardPreviewPopup.Parameter requestParameter = new RewardPreviewPopup.Parameter();
        requestParameter.Title = I2.Loc.ScriptLocalization.Get("event_return_login_amount_title");
        requestParameter.AllReward = _rewardInfo.rewards.GetRewards();
        requestParameter.ClaimCallbackHandler = OnClaimCallback;

        // A claimed day gets a whitespace-only reason, an unclaimable day gets the low-login
        // message, and a claimable day gets an empty reason.
        if(_claimed)
        {
            requestParameter.Reason = "  ";
        }
        else
        {
            if(!_canClaim)
            {
                requestParameter.Reason = I2.Loc.ScriptLocalization.Get("event_return_login_amount_low_description");
            }
            else
            {
                requestParameter.Reason = string.Empty;
            }
        }

        UI.UIManager.inst.OpenPopup ("RewardPreviewPopup", requestParameter);
    }

    public void OnClaimCallback()
    {
        if (!GloryCallbackActivityPayload.Instance.CanClaimReturnRewards)
        {
            UI.UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("exception_4200030"), null, 3f, true);
            return;
        }
        // The completion callback is empty and the animation plays right after the request is
        // sent, without waiting for the server reply.
        GloryCallbackActivityPayload.Instance.ClaimCallballUserLoginReward(_rewardInfo.internalId, ()=> {});

        Utils.PlayCollectRewardAnimation(_rewardInfo.rewards.GetRewards());
    } 
}
