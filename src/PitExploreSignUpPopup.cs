using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// Sign-up for the abyss (pit exploration) event: how many players have signed up against the
/// limit, how many of them are from the player's alliance, and the gold it costs. Signing up sends
/// Abyss:register, reloads the event data and tells the opener.
/// </summary>
public class PitExploreSignUpPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public long signupCount;
        public List<long> signupAllianceMembers;
        public Action<bool, object> signedCallback;
    }

    public UILabel signupCountLabel;
    public UILabel allianceMembersLabel;
    public UILabel costLabel;
    public UIButton signupBtn;

    private Parameter _param;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        _param = orgParam as Parameter ?? new Parameter();

        signupCountLabel.text = string.Format("{0}/{1}", _param.signupCount, PitExplorePayload.Instance.SignupMaxMembers);
        allianceMembersLabel.text = (_param.signupAllianceMembers != null ? _param.signupAllianceMembers.Count : 0).ToString();
        int cost = PitExplorePayload.Instance.NeedGoldAmount2Signup;
        costLabel.text = Utils.FormatThousands(cost.ToString());
        costLabel.color = PlayerData.inst.hostPlayer.Currency < cost ? Color.red : Color.white;
        signupBtn.isEnabled = PitExplorePayload.Instance.CanSignup;
    }

    public void OnSignupBtnClicked()
    {
        if (PlayerData.inst.hostPlayer.Currency < PitExplorePayload.Instance.NeedGoldAmount2Signup)
        {
            Utils.ShowNotEnoughGoldTip();
            return;
        }
        signupBtn.isEnabled = false;
        MessageHub.inst.GetPortByAction("Abyss:register").SendRequest(null, (bool ret, object data) =>
        {
            if (!ret)
            {
                if (!_state.isStatesInvalid)
                {
                    signupBtn.isEnabled = PitExplorePayload.Instance.CanSignup;
                }
                return;
            }
            // The sign-up changes the event's registration; the event data is loaded again so the
            // opener shows the new state.
            MessageHub.inst.GetPortByAction("Abyss:getActivityInfo").SendRequest(null, (bool loaded, object info) =>
            {
                if (loaded)
                {
                    PitExplorePayload.Instance.Decode(info as Hashtable);
                }
                if (_param.signedCallback != null)
                {
                    _param.signedCallback(loaded, info);
                }
            }, true);
            UIManager.inst.ClosePopup(ID);
        }, true);
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
