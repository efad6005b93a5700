/*
 * Shows a mail whose attachment carries personal rewards: a valor coin amount and item entries,
 * with a countdown and a collect button. OnShow reads valor_coin into valorCoin and
 * PersonalAwards. UpdateUI then builds the body text and reward rows and starts UpdateReceiveTime
 * on a repeating timer. That timer keeps the label and button in step with attachment_status and
 * the time left. A collect click requests the attachment from the server; on success the mail is
 * marked received locally and the collection animation plays. OnHide destroys the rows built for
 * this showing and stops the timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;
using GameDataLogic;
using RTLUtil;
using Pathfinding.Serialization.JsonFx;

public class PersonalAchievementMailPopup : BaseReportPopup
{
    public UITable personalRewardsTable;
    public UITable contentTable;
    public UITable outerTable;
    public UILabel receiveTimeLabel;
    public GameObject rewardRender;
    public UIButton collectBtn;
    public UILabel messageLabel;

    public GameObject personalRewards;
    public GameObject personalSlot;
    public UILabel personalTitle;

    /// <summary>
    /// Rows built from the attachment's item entries; Clean destroys them on hide.
    /// </summary>
    private List<RewardRender> rewardsrenders = new List<RewardRender>();
    /// <summary>
    /// Rows built from PersonalAwards, one per reward type, destroyed by Clean together with
    /// rewardsrenders.
    /// </summary>
    private List<NoneItemRewardRender> allianceRenders = new List<NoneItemRewardRender>();

    /// <summary>
    /// Valor coin amount read from the attachment's valor_coin key in OnShow; it feeds
    /// PersonalAwards and the coin entry queued in CollectRewards.
    /// </summary>
    private long valorCoin = 0;

    /// <summary>
    /// Set by key in InitPersonalRewards on every show, so reopening the popup shows the current
    /// valor coin amount rather than adding a second entry.
    /// </summary>
    private Dictionary<ValhallaRewardType, long> PersonalAwards = new Dictionary<ValhallaRewardType, long>();

    /// <summary>
    /// True whenever attachment_status is anything other than None, so an attachment that is
    /// already received or expired still counts and the rewards section is shown.
    /// </summary>
    public bool hasPersonalRewards
    {
        get
        {
            bool result = false;
            if (param.mail.attachment_status != (int)Mail.ATTACHMENT_STATUS.None)
            {
                result = true;
            }

            return result;
        }
    }

    /// <summary>
    /// Runs once from UpdatePersonalReward, then every second from the InvokeRepeating in UpdateUI.
    /// Received or expired attachments disable the button, and CancelInvoke stops the ticks. While
    /// time remains, the button is enabled and its click list is cleared before
    /// HandleReceiveBtnClick is added, so repeated ticks leave exactly one handler.
    /// </summary>
    public virtual void UpdateReceiveTime()
    {
        if (hasPersonalRewards)
        {
            if (maildata.attachment_status == (int)Mail.ATTACHMENT_STATUS.Received)//Received
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_received");
                collectBtn.isEnabled = false;
                CancelInvoke();
            }
            else if (maildata.AttachmentExpirationLeftTime > 0)
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_time_remaining") + Utils.ConvertSecsToString(maildata.AttachmentExpirationLeftTime);
                collectBtn.isEnabled = true;
                collectBtn.onClick.Clear();
                collectBtn.onClick.Add(new EventDelegate(HandleReceiveBtnClick));
                // With more than 5184000 seconds left, the countdown text is replaced by a single
                // space, hiding it while the button stays usable.
                if (maildata.AttachmentExpirationLeftTime > 5184000)
                {
                    receiveTimeLabel.text = " ";
                }
            }
            else
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_expired");
                collectBtn.isEnabled = false;
                CancelInvoke();
            }
        }
    }

    private void UpdateUI()
    {
        UpdateMessage();
        if (hasPersonalRewards)
        {
            personalRewards.SetActive(true);
            UpdatePersonalReward();
        }
        else
        {
            personalRewards.SetActive(false);
        }
        outerTable.repositionNow = true;
        // First tick after 2 seconds, then every second; UpdateReceiveTime cancels it once the
        // attachment is received or expired, and OnHide cancels it otherwise.
        InvokeRepeating("UpdateReceiveTime", 2f, 1f);
    }

    private void UpdateMessage()
    {
        messageLabel.text = maildata.GetBodyString();
    }

    private void UpdatePersonalReward()
    {
        // Called here so the label and button are correct at once rather than after the 2 second
        // delay of the repeating timer.
        UpdateReceiveTime();
        personalTitle.text = Utils.XLAT("id_individual_rewards");
        // One NoneItemRewardRender slot per PersonalAwards entry; InitPersonalRewards sets only
        // the ValorCoin key, so this builds one coin row.
        Dictionary<ValhallaRewardType, long>.Enumerator enumerator = PersonalAwards.GetEnumerator();
        while (enumerator.MoveNext())
        {
            GameObject unionSlot = UnityEngine.Object.Instantiate<GameObject>(personalSlot);
            unionSlot.transform.parent = personalRewardsTable.transform;
            unionSlot.transform.localPosition = Vector3.zero;
            unionSlot.transform.localScale = Vector3.one;
            unionSlot.SetActive(true);
            NoneItemRewardRender itemRender = unionSlot.GetComponent<NoneItemRewardRender>();
            itemRender.FeedData(enumerator.Current.Value, enumerator.Current.Key);
            allianceRenders.Add(itemRender);
        }

        // The raw attachment Hashtable is turned into JSON and read back as RewardData, whose item
        // map pairs an item id string with its count. Without an attachment only the coin row
        // exists and the table is not repositioned.
        Hashtable hs = (param.mail.data["attachment"] as Hashtable);
        if (hs == null)
        {
            return;
        }
        string str = Utils.Object2Json(hs);
        RewardData reward = JsonReader.Deserialize<RewardData>(str);
        if (reward.item != null)
        {
            foreach (KeyValuePair<string, int> item in reward.item)
            {
                long id = 0;
                // Converts the string key into the numeric item id used for the item config
                // lookup.
                DatabaseTools.UpdateData(item.Key, ref id);
                int amount = item.Value;
                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(id);
                GameObject rewardItem = UnityEngine.Object.Instantiate(rewardRender);
                rewardItem.transform.parent = personalRewardsTable.transform;
                rewardItem.transform.localPosition = Vector3.zero;
                rewardItem.transform.localScale = Vector3.one;
                rewardItem.SetActive(true);
                RewardRender itemRender = rewardItem.GetComponent<RewardRender>();
                SystemMessage.ItemReward systemReward = new SystemMessage.ItemReward();
                systemReward.internalID = info.internalId;
                systemReward.amount = amount;
                itemRender.Feed(systemReward);
                rewardsrenders.Add(itemRender);
            }
        }

        personalRewardsTable.Reposition();
    }

    /// <summary>
    /// Parents are cleared and objects deactivated before Destroy because Unity destroys objects
    /// only at the end of the frame; detached, inactive rows are no longer children the tables lay
    /// out in the meantime.
    /// </summary>
    private void Clean()
    {
        for (int i = 0; i < allianceRenders.Count; i++)
        {
            allianceRenders[i].transform.parent = null;
            allianceRenders[i].gameObject.SetActive(false);
            GameObject.Destroy(allianceRenders[i].gameObject);
        }
        allianceRenders.Clear();

        foreach (RewardRender renderI in rewardsrenders)
        {
            renderI.transform.parent = null;
            renderI.gameObject.SetActive(false);
            GameObject.Destroy(renderI.gameObject);
        }
        rewardsrenders.Clear();
    }

    /// <summary>
    /// Both handlers remove themselves on their first call, so each table gets one extra layout
    /// pass per showing.
    /// </summary>
    protected virtual void AddEventHandlers()
    {
        outerTable.onReposition += HandleRewardsContentTableReposition;
        personalRewardsTable.onReposition += HandlePersonalRewardsTableReposition;
    }

    private void RemoveEventHandlers()
    {
        outerTable.onReposition = null;
    }

    /// <summary>
    /// After the first layout of the reward rows, asks the same table to lay out once more.
    /// </summary>
    private void HandlePersonalRewardsTableReposition()
    {
        personalRewardsTable.onReposition -= HandlePersonalRewardsTableReposition;
        personalRewardsTable.repositionNow = true;
    }

    protected void HandleBackBtnClick()
    {
        UIManager.inst.BackToPreDlg();
    }

    protected void HandleCloseBtnClick()
    {
        UIManager.inst.CloseDlg();
    }

    /// <summary>
    /// Closes every popup, this one included, before opening the achievement dialog through
    /// ValhallaPayload.
    /// </summary>
    public void OnAchievementBtnClicked()
    {
        UIManager.inst.CloseAllPopup();
        ValhallaPayload.Instance.OpenValhallaFunction("Valhalla/ValhallaAchievementDlg", null);
    }

    /// <summary>
    /// Defers the outer table's follow-up reposition to the end of the frame through
    /// Utils.ExecuteAtTheEndOfFrame, so it runs after the current layout work.
    /// </summary>
    protected void HandleRewardsContentTableReposition()
    {
        outerTable.onReposition -= HandleRewardsContentTableReposition;
        Utils.ExecuteAtTheEndOfFrame(RepositionContentTable);
    }

    private void RepositionContentTable()
    {
        outerTable.repositionNow = true;
    }

    /// <summary>
    /// The button is disabled and the timer cancelled before the request. Otherwise a tick of
    /// UpdateReceiveTime could re-enable the button while the claim is pending.
    /// </summary>
    protected void HandleReceiveBtnClick()
    {
        collectBtn.isEnabled = false;
        CancelInvoke();

        PlayerData.inst.mail.API.GainAttachment((int)maildata.category, maildata.mailID, GainAttachmentCallBack);
    }

    /// <summary>
    /// On success the received status is set locally, so UpdateReceiveTime shows the received label
    /// and keeps the button disabled; then the rewards animate. When ok is false nothing changes
    /// here.
    /// </summary>
    void GainAttachmentCallBack(bool ok, object data)
    {
        if (ok)
        {
            maildata.attachment_status = (int)Mail.ATTACHMENT_STATUS.Received;
            UpdateReceiveTime();
            CollectRewards();
        }
    }

    void CollectHeroCoin()
    {
        ValhallaPayload.Instance.ShowCollectEffect(ValhallaPayload.Instance.ValorCoinImagePath, valorCoin);
    }

    /// <summary>
    /// Clears the shared RewardsCollectionAnimator, then queues the attachment's items with a
    /// positive count and, always, the valor coin entry. Nothing is queued or played if the
    /// attachment has no item map.
    /// </summary>
    void CollectRewards()
    {
        Hashtable hs = (param.mail.data["attachment"] as Hashtable);
        if (hs == null)
        {
            return;
        }
        string str = Utils.Object2Json(hs);
        RewardData reward = JsonReader.Deserialize<RewardData>(str);
        if (reward.item != null)
        {
            RewardsCollectionAnimator.Instance.Clear();
            foreach (KeyValuePair<string, int> item in reward.item)
            {
                long id = 0;
                DatabaseTools.UpdateData(item.Key, ref id);
                int amount = item.Value;
                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(id);
                ItemRewardInfo.Data itemData = new ItemRewardInfo.Data();
                itemData.icon = info.ImagePath;
                itemData.count = amount;

                // Items with a zero or negative count are left out of the animation.
                if (itemData.count > 0)
                {
                    RewardsCollectionAnimator.Instance.items.Add(itemData);
                }
            }

            ItemRewardInfo.Data coinData = new ItemRewardInfo.Data();
            coinData.count = valorCoin;
            coinData.icon = ValhallaPayload.Instance.ValorCoinImagePath;
            RewardsCollectionAnimator.Instance.items.Add(coinData);

            RewardsCollectionAnimator.Instance.CollectItems(false);
            RewardsCollectionAnimator.Instance.CollectResource(false);
        }
    }

    protected void HandleContactBtnClick()
    {
        Utils.PopUpCommingSoon();
    }

    private void InitPersonalRewards()
    {
        PersonalAwards[ValhallaRewardType.ValorCoin] = valorCoin;
    }

    /// <summary>
    /// Without an attachment table this returns before UpdateUI and AddEventHandlers, so no rows,
    /// message or timer are set up for the showing.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        if (hasPersonalRewards == true)
        {
            Hashtable hs = (param.mail.data["attachment"] as Hashtable);
            if (hs == null)
            {
                return;
            }

            // Reads the valor_coin value from the attachment into valorCoin, which
            // InitPersonalRewards then copies into PersonalAwards.
            DatabaseTools.UpdateData(hs, "valor_coin", ref valorCoin);
            InitPersonalRewards();
        }
        
        UpdateUI();
        AddEventHandlers();
    }

    /// <summary>
    /// Clean destroys the rows built this showing, so the next OnShow starts from an empty table;
    /// CancelInvoke stops the countdown.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clean();
        RemoveEventHandlers();
        CancelInvoke();
    }
}
