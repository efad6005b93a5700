/*
 * Popup variant whose attachment can be claimed only on a new enough client. On each tick,
 * UpdateReceiveTime compares the running version with the mail's target version. It then points
 * the button either at the update URL or at the normal claim handler. Received and expired states
 * stop the tick.
 */
using System.Collections.Generic;
using UnityEngine;

public class UpdateMailPopup : SystemMailPopup
{
    public UILabel receiveBtnLabel;
    private List<RewardRender> renders = new List<RewardRender>();

    public override void UpdateReceiveTime()
    {
        // Cleared at the top of every tick so that handlers never pile up across the per-second
        // calls.
        receiveBtn.onClick.Clear();
        //已领取
        if (systemMessage.attachment_status == (int)Mail.ATTACHMENT_STATUS.Received)
        {
            receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_received");
            receiveBtnLabel.text = Utils.XLAT("mail_notice_uppercase_receive_button");
            receiveBtn.isEnabled = false;
            CancelInvoke();
        }
        //否则就判断是否到期
        else if (systemMessage.AttachmentExpirationLeftTime > 0)
        {
            receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_time_remaining") + Utils.ConvertSecsToString(systemMessage.AttachmentExpirationLeftTime);
            // While the client is older than targetVersion, the button opens the update page
            // instead of claiming. Once the version matches or passes the target, the next tick
            // switches the button to the claim handler. In that branch isEnabled is left as it
            // was.
            if (systemMessage.GetCurrentVersion() < systemMessage.targetVersion)
            {
                receiveBtn.isEnabled = true;
                receiveBtnLabel.text = Utils.XLAT("mail_uppercase_update_button");
                receiveBtn.onClick.Add(new EventDelegate(HandleUpdateBtnClick));
            }
            else
            {
                receiveBtnLabel.text = Utils.XLAT("mail_notice_uppercase_receive_button");
                receiveBtn.onClick.Add(new EventDelegate(HandleReceiveBtnClick));
            }
            
        }
        else
        {
            //超时
            receiveBtnLabel.text = Utils.XLAT("mail_notice_uppercase_receive_button");
            receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_expired");
            receiveBtn.isEnabled = false;
            CancelInvoke();
        }
    }

    protected override void AddEventHandlers()
    {
        contactBtn.onClick.Add(new EventDelegate(HandleContactBtnClick)); // 联系作者
        rewardsTable.onReposition += HandleRewardsTableReposition; // 奖励table刷新
        rewardsContentTable.onReposition += HandleRewardsContentTableReposition; // 奖励content刷新
    }
    /// <summary>
    /// Opens the update URL only when one is set. It neither claims the reward nor changes the
    /// button.
    /// </summary>
    void HandleUpdateBtnClick()
    {
        //整体跳转
        if (!string.IsNullOrEmpty(NetApi.inst.UpdateURL))
            Application.OpenURL(NetApi.inst.UpdateURL);

    }
}
