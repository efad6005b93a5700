/*
 * Shows the first-clear chest for one battle. The Parameter carries the battle config, its chest
 * status and a callback, which OnCreate copies into fields. OnShow then shows the collect button
 * only when the chest is not in the not_ready state. Collecting a can_claim chest sends
 * claimBattleReward, and the response is passed to MerlinTrialsHelper.UpdateChestData. The
 * callback then receives the success flag. Pressing collect on an already claimed chest only shows
 * a toast.
 */
using System;
using System.Collections;
using UI;
using UnityEngine;

public class MerlinTrialsChestPopup : MerlinTrialsRewardBasePopup
{
    public class Parameter : Popup.PopupParameter
    {
        public MerlinTrialsMainInfo merlinMainInfo;
        public MerlinChestStatus chestStatus;
        public Action<bool> onChestCollected;
    }

    [SerializeField]
    private UIButton _buttonCollect;
    [SerializeField]
    private GameObject _includeButtonFrame;
    [SerializeField]
    private GameObject _excludeButtonFrame;

    /// <summary>
    /// Null when no Parameter was passed. Collecting then does nothing and GetRewardId returns 0.
    /// </summary>
    private MerlinTrialsMainInfo _merlinMainInfo;
    private MerlinChestStatus _chestStatus;

    private Action<bool> _onChestCollected;

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);
        var param = orgParam as Parameter;
        if (param != null)
        {
            _merlinMainInfo = param.merlinMainInfo;
            _chestStatus = param.chestStatus;
            _onChestCollected = param.onChestCollected;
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
        if (_merlinMainInfo == null)
        {
            return;
        }

        // A not_ready chest matches neither branch, so pressing does nothing.
        if (_chestStatus == MerlinChestStatus.claimed)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_trial_rewards_collect_success"), null, 3f, true);
        }
        else if (_chestStatus == MerlinChestStatus.can_claim)
        {
            var param = new Hashtable();
            param.Add("battleId", _merlinMainInfo.internalId);
            MessageHub.inst.GetPortByAction("Merlin:claimBattleReward").SendRequest(param, (bool result, object msg) =>
            {
                // The effect and the close happen before the chest data update below.
                if (result)
                {
                    ShowCollectEffect(); 
                    OnClosePressed();
                }
                // Runs on failure too. A failed call that gives no Hashtable makes msg null, and
                // UpdateChestData returns at once. trialId is the group key, the same one
                // GetChestStatus uses.
                MerlinTrialsHelper.inst.UpdateChestData(_merlinMainInfo.trialId, msg as Hashtable);
                if (_onChestCollected != null)
                {
                    _onChestCollected(result);
                }
            });
        }
    }

    /// <summary>
    /// Returns the battle's firstRewardId, which the base popup uses to show the reward.
    /// </summary>
    protected override long GetRewardId()
    {
        if (_merlinMainInfo != null)
        {
            return _merlinMainInfo.firstRewardId;
        }
        return 0;
    }

    /// <summary>
    /// A not_ready chest hides the collect button and its frame and shows the frame without it.
    /// Every other status does the opposite.
    /// </summary>
    private void UpdateUI()
    {
        NGUITools.SetActive(_buttonCollect.gameObject, _chestStatus != MerlinChestStatus.not_ready);
        NGUITools.SetActive(_includeButtonFrame, _chestStatus != MerlinChestStatus.not_ready);
        NGUITools.SetActive(_excludeButtonFrame, _chestStatus == MerlinChestStatus.not_ready);
    }
}
