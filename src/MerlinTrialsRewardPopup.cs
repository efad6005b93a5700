/*
 * Popup for claiming a trial's daily reward. OnCreate stores the main trial entry, the weekday,
 * the challenge count and the success callback from its parameter, and GetRewardId then points the
 * base list at that entry's daily reward. The description is built from the weekday, the group
 * name and the count. Collecting sends the claim request; on success it plays the collect effect,
 * closes the popup, marks the day claimed and runs the callback.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class MerlinTrialsRewardPopup : MerlinTrialsRewardBasePopup
{
    public class Parameter : Popup.PopupParameter
    {
        public MerlinTrialsMainInfo merlinMainInfo;
        public int dayOfWeek;
        public long challengeCount;
        public System.Action onRewardClaimedSuccess;
    }

    [SerializeField]
    private UILabel _rewardDescription;

    private int _dayOfWeek;
    private long _challengeCount;
    private MerlinTrialsMainInfo _merlinMainInfo;
    private System.Action _onRewardClaimedSuccess;

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);
        Parameter param = orgParam as Parameter;
        if(param != null)
        {
            _dayOfWeek = param.dayOfWeek;
            _challengeCount = param.challengeCount;
            _merlinMainInfo = param.merlinMainInfo;
            _onRewardClaimedSuccess = param.onRewardClaimedSuccess;
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    public void OnCollectPressed()
    {
		// With no main entry there is nothing to claim, so no request is sent.
		if (_merlinMainInfo == null)
		{
			return;
		}
		Hashtable data = new Hashtable ();
		data.Add ("battleId", _merlinMainInfo.internalId);
		data.Add ("day", _dayOfWeek);
		MessageHub.inst.GetPortByAction ("Merlin:claimDailyReward").SendRequest (data, (bool ret, object data_l) =>
		{
			// On failure the popup stays open and nothing changes.
			if (ret)
            {
                ShowCollectEffect();
                OnClosePressed();
                MerlinTrialsHelper.inst.UpdateDailyData(_dayOfWeek, true);

                if(_onRewardClaimedSuccess != null)
                {
                    _onRewardClaimedSuccess();
                }
            }
		}, true);
    }

    /// <summary>
    /// Returns 0 when no main entry was passed in.
    /// </summary>
    protected override long GetRewardId()
    {
        if(_merlinMainInfo != null)
        {
            return _merlinMainInfo.dailyRewardId;
        }
        return 0;
    }

    private void UpdateUI()
    {
        // Template parameters are "0" for the weekday text, "1" for the group's localized name
        // (added only when the group is found) and "2" for the challenge count.
        Dictionary<string, string> pairs = new Dictionary<string, string>();
        pairs.Add("0", MerlinTrialsHelper.inst.GetDayString(_dayOfWeek));
        pairs.Add("2", _challengeCount.ToString());
        if (_merlinMainInfo != null)
        {
            MerlinTrialsGroupInfo trialInfo = ConfigManager.inst.DB_MerlinTrialsGroup.Get(_merlinMainInfo.trialId);
            if (trialInfo != null)
            {
                pairs.Add("1", trialInfo.LocName);
            }
        }

        _rewardDescription.text = ScriptLocalization.GetWithPara("trial_challenge_rewards_final_description", pairs, true);
    }
}
