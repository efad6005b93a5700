/*
 * Shows a system mail: the body text with emoji processing, reward rows for resources, items,
 * gold, fund and honor, and a button that claims the attachment. When the mail carries a link, the
 * button first opens the link. It becomes the claim button only after linkClicked is set. OnShow
 * takes the SystemMessage from the parameter, and UpdateUI rebuilds the rows and starts a
 * repeating UpdateReceiveTime that keeps the button and countdown current. A successful claim
 * marks the mail received, rebuilds the view and animates items and resources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;
using GameDataLogic;
using RTLUtil;
using Pathfinding.Serialization.JsonFx;

public class SystemMailPopup:BaseReportPopup
{
    /// <summary>
    /// Mail shown by this popup, set in OnShow before any update runs; every update method reads
    /// it.
    /// </summary>
    protected SystemMessage systemMessage;

    public UITable rewardsTable;
    public UITable rewardsContentTable;
    public UITable contentTable;
    public UITable messageTable;
    public UILabel receiveTimeLabel;
    public GameObject rewardRender;
    public UIButton receiveBtn;
    public UIButton contactBtn;
    public UILabel messageLabel;
    public UILabel btnLabel;
    
    private static Dictionary<string, int> dpx;

    /// <summary>
    /// Rows currently under rewardsTable; Clean destroys them before each rebuild.
    /// </summary>
    private List<RewardRender> rewardsrenders = new List<RewardRender>();

    /// <summary>
    /// Runs from UpdateReward and then every second. Without a link, the button claims while time
    /// remains. With a link, it claims only once linkClicked is 1; until then it opens the link and
    /// its label says so. Received or expired attachments disable the button and stop the timer in
    /// both cases. The click list is cleared before each Add, so repeated ticks keep one handler.
    /// </summary>
    public virtual void UpdateReceiveTime()
    {
        if (string.IsNullOrEmpty(systemMessage.link))
        {
            if (systemMessage.attachment_status == (int)Mail.ATTACHMENT_STATUS.Received)//Received
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_received");
                receiveBtn.isEnabled = false;
                CancelInvoke();
            }
            else if (systemMessage.AttachmentExpirationLeftTime > 0)
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_time_remaining") + Utils.ConvertSecsToString(systemMessage.AttachmentExpirationLeftTime);
                receiveBtn.isEnabled = true;
                receiveBtn.onClick.Clear();
                receiveBtn.onClick.Add(new EventDelegate(HandleReceiveBtnClick));
                // With more than 5184000 seconds left, the countdown text becomes a single space.
                if (systemMessage.AttachmentExpirationLeftTime > 5184000)
                {
                    receiveTimeLabel.text = " ";
                }
            }
            else
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_expired");
                receiveBtn.isEnabled = false;
                CancelInvoke();
            }
        }
        else
        {
            if (systemMessage.attachment_status == (int)Mail.ATTACHMENT_STATUS.Received)//Received
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_received");
                receiveBtn.isEnabled = false;
                CancelInvoke();
            } 
            else if (systemMessage.AttachmentExpirationLeftTime > 0)
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_time_remaining") + Utils.ConvertSecsToString(systemMessage.AttachmentExpirationLeftTime);
                // A first click opens the link through HandleLinkBtnClick and sets linkClicked to
                // 1. The next tick, at most a second later, rebinds the button to
                // HandleReceiveBtnClick, relabels it and enables it.
                if (systemMessage.linkClicked == 1)
                {
                    receiveBtn.onClick.Clear();
                    receiveBtn.onClick.Add(new EventDelegate(HandleReceiveBtnClick));
                    btnLabel.text = Utils.XLAT("mail_notice_uppercase_receive_button");
                    receiveBtn.isEnabled = true;
                }
                else
                {
                    receiveBtn.onClick.Clear();
                    receiveBtn.onClick.Add(new EventDelegate(HandleLinkBtnClick));
                    btnLabel.text = Utils.XLAT("mail_access_link_button");
                    receiveBtn.isEnabled = true;
                }
            }
            else
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_expired");
                receiveBtn.isEnabled = false;
                CancelInvoke();
            }
        }
    }

    /// <summary>
    /// Disables the button until the next UpdateReceiveTime tick swaps it to the claim action; the
    /// flag is set even when link is empty.
    /// </summary>
    void HandleLinkBtnClick()
    {
        if (!string.IsNullOrEmpty(systemMessage.link))
        {
            Application.OpenURL(systemMessage.link);
        }
        receiveBtn.isEnabled = false;
        systemMessage.linkClicked = 1;
    }

    /// <summary>
    /// Rows are rebuilt before the timer starts. After a claim this runs again: UpdateReward's
    /// UpdateReceiveTime cancels invokes before the new InvokeRepeating, so the first tick two
    /// seconds later sees Received and cancels again.
    /// </summary>
    private void UpdateUI()
    {
        UpdateReward();
        UpdateMessage();
        InvokeRepeating("UpdateReceiveTime", 2f, 1f);
    }

    private void UpdateMessage()
    {
        messageLabel.text = systemMessage.GetBodyString();
        EmojiManager.Instance.ProcessEmojiLabel(messageLabel);
    }

    /// <summary>
    /// Clean runs first so a rebuild, as after a claim, does not duplicate rows. Rows are added in
    /// the order resources, items, gold, then fund and honor. A null reward hides the whole rewards
    /// block but still updates the button state.
    /// </summary>
    private void UpdateReward()
    {
        Clean();
        if (systemMessage.reward == null)
        {
            rewardsContentTable.gameObject.SetActive(false);
        }
        else
        {
            rewardsContentTable.gameObject.SetActive(true);

            UpdateResources();
            UpdateItems();
            UpdateGold();
            UpdateFundAndHonor();
        }

        UpdateReceiveTime();
        rewardsTable.repositionNow = true;
        contentTable.repositionNow = true;
    }

    private void UpdateResources()
    {
        if (systemMessage.reward == null)
        {
            return;
        }
        List<SystemMessage.ResourceReward> resources = systemMessage.reward.resources;
        if (resources == null)
        {
            return;
        }

        for (int i = 0; i < resources.Count; i++)
        {
            // NGUITools.AddChild instantiates the prefab under rewardsTable and resets its local
            // transform and layer.
            GameObject rewardItem = NGUITools.AddChild(rewardsTable.gameObject,rewardRender);
            rewardItem.SetActive(true);
            RewardRender itemRender = rewardItem.GetComponent<RewardRender>();
            itemRender.Feed(resources[i]);
            rewardsrenders.Add(itemRender);
        }
    }

    private void UpdateItems()
    {
        if (systemMessage.reward == null)
        {
            return;
        }
        List<SystemMessage.ItemReward> items = systemMessage.reward.items;
        if (items == null)
        {
            return;
        }

        for (int i = 0; i < items.Count; i++)
        {
            GameObject rewardItem = NGUITools.AddChild(rewardsTable.gameObject, rewardRender);
            rewardItem.SetActive(true);
            RewardRender itemRender = rewardItem.GetComponent<RewardRender>();
            itemRender.Feed(items[i]);
            rewardsrenders.Add(itemRender);
        }
    }

    private void UpdateGold()
    {
        if (systemMessage.reward == null)
        {
            return;
        }
        SystemMessage.GoldReward reward = systemMessage.reward.goldReward;
        if (reward != null)
        {
            GameObject rewardItem = NGUITools.AddChild(rewardsTable.gameObject, rewardRender);
            rewardItem.SetActive(true);
            RewardRender itemRender = rewardItem.GetComponent<RewardRender>();
            itemRender.Feed(reward);
            rewardsrenders.Add(itemRender);
        }
    }

    private void UpdateFundAndHonor()
    {
        if (systemMessage.reward == null)
        {
            return;
        }

        // Only positive fund and honor values get a row; a zero value leaves its row out.
        if (systemMessage.reward.fund > 0)
        {
            GameObject rewardItem = NGUITools.AddChild(rewardsTable.gameObject, rewardRender);
            rewardItem.SetActive(true);
            RewardRender itemRender = rewardItem.GetComponent<RewardRender>();
            itemRender.Feed("Texture/Alliance/alliance_fund", Utils.XLAT("id_fund"), systemMessage.reward.fund);
            rewardsrenders.Add(itemRender);
        }

        if (systemMessage.reward.honor > 0)
        {
            GameObject rewardItem = NGUITools.AddChild(rewardsTable.gameObject, rewardRender);
            rewardItem.SetActive(true);
            RewardRender itemRender = rewardItem.GetComponent<RewardRender>();
            itemRender.Feed("Texture/Alliance/alliance_honor", Utils.XLAT("id_honor"), systemMessage.reward.honor);
            rewardsrenders.Add(itemRender);
        }
    }

    private void Clean()
    {
        foreach (RewardRender renderI in rewardsrenders)
        {
            GameObject.Destroy(renderI.gameObject);
        }
        rewardsrenders.Clear();
    }

    /// <summary>
    /// contactBtn gets a fresh delegate on every show; RemoveEventHandlers clears its click list on
    /// hide, so handlers do not pile up across shows.
    /// </summary>
    protected virtual void AddEventHandlers()
    {
        contactBtn.onClick.Add(new EventDelegate(HandleContactBtnClick));
        rewardsTable.onReposition += HandleRewardsTableReposition;
        rewardsContentTable.onReposition += HandleRewardsContentTableReposition;
    }

    /// <summary>
    /// Clears both buttons' click lists; receiveBtn is bound again by the next UpdateReceiveTime.
    /// </summary>
    private void RemoveEventHandlers()
    {
        receiveBtn.onClick.Clear();
        contactBtn.onClick.Clear();
        rewardsTable.onReposition = null;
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
    /// One-shot: after the reward rows are first laid out, the tables that hold them lay out again
    /// to fit the new size.
    /// </summary>
    protected void HandleRewardsTableReposition()
    {
        rewardsTable.onReposition -= HandleRewardsTableReposition;
        rewardsContentTable.repositionNow = true;
        messageTable.repositionNow = true;
    }

    /// <summary>
    /// One-shot: defers contentTable's reposition to the end of the frame, after
    /// rewardsContentTable has finished its layout.
    /// </summary>
    protected void HandleRewardsContentTableReposition()
    {
        rewardsContentTable.onReposition -= HandleRewardsContentTableReposition;
        Utils.ExecuteAtTheEndOfFrame(RepositionContentTable);
    }

    private void RepositionContentTable()
    {
        contentTable.repositionNow = true;
    }

    /// <summary>
    /// The button is disabled and the timer cancelled before the request, so no tick re-enables the
    /// button while the claim is pending.
    /// </summary>
    protected void HandleReceiveBtnClick()
    {
        receiveBtn.isEnabled = false;
        CancelInvoke();
        
        PlayerData.inst.mail.API.GainAttachment((int)systemMessage.category, systemMessage.mailID, GainAttachmentCallBack);
    }

    /// <summary>
    /// Success sets the received status locally, rebuilds the view with the received label and a
    /// disabled button, then animates the rewards. When ok is false nothing changes here.
    /// </summary>
    protected void GainAttachmentCallBack(bool ok,object data)
    {
        if (ok)
        {
            systemMessage.attachment_status = (int)Mail.ATTACHMENT_STATUS.Received;
            UpdateUI();
            CollectRewards();
        }
    }

    /// <summary>
    /// Items come from the raw attachment table, converted to JSON and read as RewardData;
    /// resources come from systemMessage.reward. Each item is queued with its count, and each
    /// resource with a type chosen by name (food, wood, ore or silver). Then both collections are
    /// played.
    /// </summary>
    private void CollectRewards()
    {
        Hashtable hs = (param.mail.data["attachment"] as Hashtable);
        if (hs == null)
        {
            return;
        }
        string str = Utils.Object2Json(hs);
        RewardData reward = JsonReader.Deserialize<RewardData>(str);
        if(reward.item != null)
        {
            RewardsCollectionAnimator.Instance.Clear();
            foreach(KeyValuePair<string, int> item in reward.item)
            {
                long id = 0;
                DatabaseTools.UpdateData(item.Key, ref id);
                int amount = item.Value;
                ItemStaticInfo info =  ConfigManager.inst.DB_Items.GetItem(id);
                ItemRewardInfo.Data itemData = new ItemRewardInfo.Data();
                itemData.icon = info.ImagePath;
                itemData.count = amount;

                RewardsCollectionAnimator.Instance.items.Add(itemData);
            }
        }
        List<SystemMessage.ResourceReward> resources = systemMessage.reward.resources;
        if(resources != null)
        {
            for(int i=0;i<resources.Count;i++)
            {
                ResRewardsInfo.Data data = new ResRewardsInfo.Data();
                data.count = resources[i].amount;
                switch(resources[i].resourceName)
                {
                    case "food":
                        data.rt = ResRewardsInfo.ResType.Food;
                        break;
                    case "wood":
                        data.rt = ResRewardsInfo.ResType.Wood;
                        break;
                    case "ore":
                        data.rt = ResRewardsInfo.ResType.Ore;
                        break;
                    case "silver":
                        data.rt = ResRewardsInfo.ResType.Silver;
                        break;
                }
                RewardsCollectionAnimator.Instance.Ress.Add(data);
            }
        }
        RewardsCollectionAnimator.Instance.CollectItems(false);
        RewardsCollectionAnimator.Instance.CollectResource(false);
    }

    protected void HandleContactBtnClick()
    {
        Utils.PopUpCommingSoon();
    }

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Must be set before UpdateUI, since every update reads systemMessage.
        systemMessage = ((orgParam as Parameter).mail as SystemMessage);
        UpdateUI();
        AddEventHandlers();
    }

    /// <summary>
    /// Rows are not destroyed here; the next UpdateReward's Clean removes them. CancelInvoke stops
    /// the countdown.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandlers();
        CancelInvoke();
    }
}
