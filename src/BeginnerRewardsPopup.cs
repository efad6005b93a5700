/*
 * Mail report popup that shows a mail's body and attachment rewards and lets the player claim
 * them. Clicking claim first queues each attached item on RewardsCollectionAnimator and plays the
 * collection, then asks the mail API to gain the attachment. Only a successful callback marks the
 * attachment as received and disables the claim button.
 */
using System;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

public class BeginnerRewardsPopup : BaseReportPopup
{
	public UILabel content;
	public RewardItemComponent ric;
	public UILabel info;
	public GameObject group;
	public GameObject btnCollection;

	private void Init()
	{
		this.content.text = base.param.mail.GetBodyString();
		BuilderFactory.Instance.HandyBuild(this.headerTexture, "Texture/GUI_Textures/mail_report_winner", null, true, false, string.Empty);
		this.SetInfo();
		this.ric.FeedData(base.AnalyzeCollectedRewards());
		this.UpdateBtnState();
	}

	private void SetInfo()
	{
		MailType type = this.maildata.type;
		if (type != MailType.MAIL_TYPE_PVE_BATTLE_REPORT)
		{
		}
	}

	private void CollectRewards()
	{
		Hashtable hashtable = base.param.mail.data["attachment"] as Hashtable;
		if (hashtable == null)
		{
			return;
		}
		string s = Utils.Object2Json(hashtable);
		RewardData rewardInfo = JsonReader.Deserialize<RewardData>(s);
		List<IconData> list = new List<IconData>();
		if (rewardInfo.item != null)
		{
			// The animator's list is cleared first so that only this mail's items are animated;
			// CollectItems below still runs when item is null.
			RewardsCollectionAnimator.Instance.Clear();
			using (Dictionary<string, int>.Enumerator enumerator = rewardInfo.item.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					KeyValuePair<string, int> keyValuePair = enumerator.Current;
					long itemID = 0L;
					// The dictionary key is the item id as text, and the value is the count shown
					// in the animation.
					DatabaseTools.UpdateData(keyValuePair.Key, ref itemID);
					int count = keyValuePair.Value;
					ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemID);
					ItemRewardInfo.Data itemReward = new ItemRewardInfo.Data();
					itemReward.icon = item.ImagePath;
					itemReward.count = count;
					RewardsCollectionAnimator.Instance.items.Add(itemReward);
				}
			}
		}
		RewardsCollectionAnimator.Instance.CollectItems(false);
	}

	private void UpdateBtnState()
	{
		// The button is enabled for every attachment status except Received.
		if (base.param.mail.attachment_status == (int)Mail.ATTACHMENT_STATUS.Received)
		{
			this.btnCollection.GetComponent<UIButton>().isEnabled = false;
		}
		else
		{
			this.btnCollection.GetComponent<UIButton>().isEnabled = true;
		}
	}

	public void OnClaimRewardClicked()
	{
		this.CollectRewards();
		PlayerData.inst.mail.API.GainAttachment((int)base.maildata.category, base.param.mail.mailID, new Action<bool, object>(this.GainAttachmentCallBack));
	}

	private void GainAttachmentCallBack(bool ok, object obj)
	{
		if (ok)
		{
			// Stores the received status locally and refreshes the button; if the call fails, the
			// button stays enabled.
			base.param.mail.attachment_status = (int)Mail.ATTACHMENT_STATUS.Received;
			this.UpdateBtnState();
		}
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		this.Init();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
	}
}
