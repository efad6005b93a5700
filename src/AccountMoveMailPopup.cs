/*
 * Shows the account move system mail, using the configured migration rewards in place of the
 * mail's own reward list, with a start button that requests a migration code. The remaining
 * attachment time drives both the time label and whether that button can be pressed.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;

public class AccountMoveMailPopup : SystemMailPopup
{
    [SerializeField]
    UIButton _buttonStartMove;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        PackageMigrateRewardsInfo rewardInfo = AccountMovePayload.Instance.GetAccountMigrateRewardInfo();
        List<SystemMessage.ItemReward> itemRewardList = new List<SystemMessage.ItemReward>();
        // Each reward key is parsed as an item id. A key that does not parse gives id 0, because
        // TryParse sets its output to zero on failure.
        if (rewardInfo != null && rewardInfo.Rewards != null)
        {
            foreach (var pair in rewardInfo.Rewards.rewards)
            {
                long itemId = 0;
                long.TryParse(pair.Key, out itemId);
                SystemMessage.ItemReward item = new SystemMessage.ItemReward();
                item.internalID = itemId;
                item.amount = pair.Value;
                itemRewardList.Add(item);
            }
        }

        BaseReportPopup.Parameter param = orgParam as BaseReportPopup.Parameter;
        if (param != null)
        {
            this.systemMessage = param.mail as SystemMessage;
            // The mail's reward is replaced by a new one holding only the configured items, before
            // the base popup renders it.
            this.systemMessage.reward = new SystemMessage.Reward();
            this.systemMessage.reward.items = itemRewardList;
            param.mail = systemMessage;
        }

        // When the parameter is not a report parameter, base.OnShow receives null and the mail is
        // left untouched.
        base.OnShow(param);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    public void OnAccountMoveStart()
    {
        // The payload copies the returned code to the clipboard; the callback here does not use
        // the result.
        AccountMovePayload.Instance.SyncAccountMigrateCode((bool ret, object data) =>
        {
        });
    }

    public override void UpdateReceiveTime()
    {
        if (this.systemMessage == null)
        {
            return;
        }

        // Only a positive remaining time enables the start button. Zero or less shows the expired
        // text and disables it. Past the threshold below, the button stays enabled and only the
        // label is blanked.
        if (this.systemMessage.AttachmentExpirationLeftTime > 0)
        {
            this.receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_time_remaining") + Utils.ConvertSecsToString(this.systemMessage.AttachmentExpirationLeftTime);
            _buttonStartMove.isEnabled = true;
            // Invisible at expiration time more than 60 days later
            if (this.systemMessage.AttachmentExpirationLeftTime > 5184000)
            {
                receiveTimeLabel.text = string.Empty;
            }
        }
        else
        {
            this.receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_expired");
            _buttonStartMove.isEnabled = false;
        }
    }
}
