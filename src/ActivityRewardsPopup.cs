/*
 * Mail report popup for activity rewards. On each show it fills in the body text, header texture
 * and reward list from the mail. It sizes the background to the reward group and enables the claim
 * button only while the attachment is not yet received. Claiming plays a sound and requests the
 * attachment; on success it marks the mail received and disables the button.
 */
using UnityEngine;
using I2.Loc;
using UI;

public class ActivityRewardsPopup : BaseReportPopup 
{
	public UILabel content;
	public RewardItemComponent ric;
	public GameObject itemsGroup;
	public UISprite bg;
	public GameObject btnCollection;


	private void Init()
	{
		content.text = param.mail.GetBodyString();
		BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_winner", null, true, true);
		ric.FeedData(AnalyzeCollectedRewards());
		ArrangeLayout();
		UpdateBtnState();
	}

	private void ArrangeLayout()
	{
		Bounds bd = NGUIMath.CalculateRelativeWidgetBounds(itemsGroup.transform);
		float boundHeight = bd.size.y;
		// The background is 25 units taller than the measured group; for a group 180.6 high, (int)
		// gives 180 and the height becomes 205.
		bg.height = (int)boundHeight + 25;
	}

	private void CollectRewards()
	{
		CollectRewardsBase();
	}

	private void UpdateBtnState()
	{
		if(param.mail.attachment_status == (int)Mail.ATTACHMENT_STATUS.Received)
		{
			btnCollection.GetComponent<UIButton>().isEnabled = false;
		}
		else
		{
			btnCollection.GetComponent<UIButton>().isEnabled = true;
		}
	}

	public void OnClaimRewardClicked()
	{
		// The base collection runs before the server request is sent and does not wait for its
		// result.
		CollectRewards();
		AudioManager.Instance.PlaySound("sfx_mail_reward");
        PlayerData.inst.mail.API.GainAttachment((int)maildata.category, param.mail.mailID, GainAttachmentCallBack);
	}
	
	private void GainAttachmentCallBack(bool ok, object obj)
	{
        // On failure, the attachment status and the button stay unchanged.
        if (ok) 
		{
            param.mail.attachment_status = (int)Mail.ATTACHMENT_STATUS.Received;
            UpdateBtnState();
        }
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		Init();
	}
	
	public override void OnHide (UIControler.UIParameter orgParam)
	{
		base.OnHide (orgParam);
	}
}
