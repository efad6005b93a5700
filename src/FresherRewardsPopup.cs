/*
 * Shows a system mail that grants starter rewards, with a claim button. Init fills the body, feeds
 * the reward list, and chooses a description from the mail type. Claiming first plays the
 * collection animation from the attachment's items locally, then asks the mail API for the
 * attachment. Only a successful reply marks the mail as received and disables the button.
 */
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class FresherRewardsPopup : BaseReportPopup
{
    #pragma warning disable 0109
    public new UILabel content;
    #pragma warning restore 0109
    public RewardItemComponent ric;
    public GameObject btnCollection;
    public UILabel description;

    private void Init()
    {
        content.text = param.mail.GetBodyString();
        BuilderFactory.Instance.HandyBuild(headerTexture, "Texture/GUI_Textures/mail_report_winner", null, true, false, string.Empty);
        ric.FeedData(AnalyzeCollectedRewards());
        // Only the two mail types below set a description; other types leave the label unchanged.
        if (maildata.type == MailType.MAIL_TYPE_SYSTEM_VIP_TRY)
        {
            description.text = Utils.XLAT("mail_subject_beginner_vip_description");
        }
        else if(maildata.type == MailType.MAIL_TYPE_SYSTEM_FRESHER_ITEMS)
        {
            description.text = Utils.XLAT("mail_subject_player_rename_description");
        }
        UpdateBtnState();
    }

    private void CollectRewards()
    {
        // When the mail has no attachment hashtable, no animation plays.
        Hashtable reInfo = param.mail.data["attachment"] as Hashtable;
        if (reInfo == null)
        {
            return;
        }
        string jsonify = Utils.Object2Json(reInfo);
        // Converting the attachment to JSON and back turns the hashtable into a typed RewardData.
        RewardData r_info = JsonReader.Deserialize<RewardData>(jsonify);

        List<IconData> icons = new List<IconData>();

        if (r_info.item != null)
        {
            // The animator's item list is cleared only when this reward has items, before they are
            // added.
            RewardsCollectionAnimator.Instance.Clear();
            foreach (KeyValuePair<string, int> item in r_info.item)
            {
                long k = 0;
                // Item keys are ids in text form and are converted to long before the config
                // lookup.
                DB.DatabaseTools.UpdateData(item.Key, ref k);
                int v = item.Value;
                ItemStaticInfo itemData = ConfigManager.inst.DB_Items.GetItem(k);
                ItemRewardInfo.Data itemReward = new ItemRewardInfo.Data();
                itemReward.icon = itemData.ImagePath;
                itemReward.count = v;
                RewardsCollectionAnimator.Instance.items.Add(itemReward);
            }
        }
        RewardsCollectionAnimator.Instance.CollectItems(false);
    }

    private void UpdateBtnState()
    {
        if (null == btnCollection)
        {
            return;
        }
        UIButton button = btnCollection.GetComponent<UIButton>();

        // The button is disabled once the attachment status is Received and enabled otherwise.
        if (param.mail.attachment_status == (int)Mail.ATTACHMENT_STATUS.Received)
        {
            button.isEnabled = false;
        }
        else
        {
            button.isEnabled = true;
        }
    }

    public void OnClaimRewardClicked()
    {
        // The animation and sound run before the server call, whatever the server's reply.
        CollectRewards();
        AudioManager.Instance.PlaySound("sfx_mail_reward", false);
        PlayerData.inst.mail.API.GainAttachment((int)maildata.category, param.mail.mailID, GainAttachmentCallBack);
    }

    private void GainAttachmentCallBack(bool ok, object obj)
    {
        if (ok)
        {
            // The received state is set only on success. On failure the status does not change, so
            // the button stays enabled.
            param.mail.attachment_status = (int)Mail.ATTACHMENT_STATUS.Received;
            UpdateBtnState();
        }
    }

    public override void OnShow(UI.UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Init();
    }

    public override void OnHide(UI.UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }
}
