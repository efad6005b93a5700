using UI;

/// <summary>
/// Mail with an alliance member's donation ("AllianceMail/AllianceDonationPopup", opened only from
/// the configured stronghold level on), opened with a BaseReportPopup.Parameter: the mail's text,
/// the donated attachments, and their claim ("Mail:gainAttachment"), off once claimed
/// (attachment_status 2).
/// </summary>
public class AllianceDonationPopup : BaseReportPopup
{
    public UILabel content;
    public RewardItemComponent ric;
    public UIButton collectButton;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_winner", null, true, false, string.Empty);
        content.text = maildata != null ? maildata.GetBodyString() : string.Empty;
        ric.FeedData(AnalyzeCollectedRewards());
        UpdateButtonState();
    }

    private void UpdateButtonState()
    {
        collectButton.isEnabled = maildata != null && maildata.attachment_status != (int)Mail.ATTACHMENT_STATUS.Received;
    }

    public void OnCollectClicked()
    {
        if (maildata == null)
            return;
        collectButton.isEnabled = false;
        AudioManager.Instance.PlaySound("sfx_mail_reward", false);
        PlayerData.inst.mail.API.GainAttachment((int)maildata.category, maildata.mailID, (bool ok, object data) =>
        {
            if (ok)
            {
                maildata.attachment_status = (int)Mail.ATTACHMENT_STATUS.Received;
            }
            if (this != null && IsShown)
            {
                UpdateButtonState();
            }
        });
    }
}
