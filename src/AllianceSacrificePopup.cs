/*
 * Shows a mail popup for an alliance sacrifice reward and lets the player collect its attachment.
 * OnShow reads prestige, crystal and valor coin amounts from the mail data, stores them in two
 * award dictionaries, and UpdateUI builds one render per award plus one per attached item. A
 * repeating timer started by UpdateUI keeps the receive-time label and the collect button in step
 * with the attachment status. Pressing collect sends a gain request, and a successful reply marks
 * the attachment received and plays the collection animation. OnHide destroys every render,
 * detaches the table handlers and stops the timer.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UI;

public class AllianceSacrificePopup : BaseReportPopup
{
    public UITable allianceRewardsTable;
    public UITable personalRewardsTable;
    public UITable contentTable;
    public UITable outerTable;
    public UILabel receiveTimeLabel;
    public GameObject rewardRender;
    public UIButton collectBtn;
    public UILabel messageLabel;
    
    public GameObject allianceRewardRender;
    public UILabel allianceTitle;
    public UILabel personalTitle;
    public GameObject personalSlot;

    /// <summary>
    /// These amounts are only written when their key is present in the mail data. A missing key
    /// leaves the value from the previous show, or zero on the first show.
    /// </summary>
    private long prestige;
    private long sacrificeCrystal;
    private long valorCoin;

    /// <summary>
    /// Item renders built from the attachment; Clean destroys them on hide.
    /// </summary>
    private List<RewardRender> rewardsrenders = new List<RewardRender>();
    /// <summary>
    /// Renders for both the alliance and the personal awards; Clean destroys them on hide.
    /// </summary>
    private List<NoneItemRewardRender> allianceRenders = new List<NoneItemRewardRender>();

    private Dictionary<ValhallaRewardType, long> allianceAwards = new Dictionary<ValhallaRewardType, long>();
    private Dictionary<ValhallaRewardType, long> PersonalAwards = new Dictionary<ValhallaRewardType, long>();


    /// <summary>
    /// Runs once from UpdatePersonalReward and then every second from the timer. When the status is
    /// None it changes nothing. When the status is Received or time has run out, it disables the
    /// button and cancels the timer so the label stops updating.
    /// </summary>
    virtual public void UpdateReceiveTime()
    {
        if (maildata.attachment_status != (int)Mail.ATTACHMENT_STATUS.None)
        {
            if (maildata.attachment_status == (int)Mail.ATTACHMENT_STATUS.Received)
            {
                receiveTimeLabel.text =  Utils.XLAT("mail_notice_reward_received");
                collectBtn.isEnabled = false;
                CancelInvoke();
            }
            else if (maildata.AttachmentExpirationLeftTime > 0)
            {
                receiveTimeLabel.text = Utils.XLAT("mail_notice_reward_time_remaining") + Utils.ConvertSecsToString(maildata.AttachmentExpirationLeftTime);
                collectBtn.isEnabled = true;
                
                // Clearing before adding keeps a single click handler, even though this branch
                // runs on every tick.
                collectBtn.onClick.Clear();
                collectBtn.onClick.Add(new EventDelegate(HandleReceiveBtnClick));

                // With more than 5184000 seconds left, the countdown text is blanked but the
                // button stays enabled.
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
        UpdateAllianceReward();
        UpdatePersonalReward();
        
        outerTable.repositionNow = true;

        // The first tick comes after 2 seconds, then one each second until CancelInvoke.
        InvokeRepeating("UpdateReceiveTime", 2, 1);
    }

    private void UpdateMessage()
    {
        messageLabel.text = maildata.GetBodyString();
    }

    private void UpdateAllianceReward()
    {
        allianceTitle.text = Utils.XLAT("id_alliance_rewards");
        
        // One render per award type; a zero amount still gets a render.
        foreach (var reward in allianceAwards)
        {
            GameObject infoRender = GameObject.Instantiate(allianceRewardRender);
            infoRender.transform.parent = allianceRewardsTable.transform;
            infoRender.transform.localPosition = Vector3.zero;
            infoRender.transform.localScale = Vector3.one;
            infoRender.SetActive(true);

            NoneItemRewardRender render = infoRender.GetComponent<NoneItemRewardRender>();

            render.FeedData(reward.Value, reward.Key);
            allianceRenders.Add(render);
        }

        allianceRewardsTable.Reposition();
    }

    private void UpdatePersonalReward()
    {
        UpdateReceiveTime();
        personalTitle.text = Utils.XLAT("id_individual_rewards");


        // The personal slot renders go into allianceRenders, so Clean destroys them together with
        // the alliance ones.
        foreach (var reward in PersonalAwards)
        {
            GameObject infoRender = GameObject.Instantiate(personalSlot);
            infoRender.transform.parent = personalRewardsTable.transform;
            infoRender.transform.localPosition = Vector3.zero;
            infoRender.transform.localScale = Vector3.one;
            infoRender.SetActive(true);

            NoneItemRewardRender render = infoRender.GetComponent<NoneItemRewardRender>();

            render.FeedData(reward.Value, reward.Key);
            allianceRenders.Add(render);
        }

        // Item rewards come from the mail's own attachment table, not from the popup's data table.
        // Without an attachment only the valor coin slot is shown, and the table is not
        // repositioned here.
        var gainHash = param.mail.data["attachment"] as Hashtable;

        if (gainHash == null) return;

        var jsonString = Utils.Object2Json(gainHash);

        // The hashtable is turned into JSON and back so it can be read as a typed RewardData.
        RewardData rewards = JsonReader.Deserialize<RewardData>(jsonString);
        List<IconData> data = new List<IconData>();

        if (rewards.item != null)
        {
            foreach(KeyValuePair<string, int> item in rewards.item)
            {
                long internalId = 0L;
                // Converts the item key string into the numeric internal id used for the item
                // lookup.
                DB.DatabaseTools.UpdateData(item.Key, ref internalId);
                int count = item.Value;

                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(internalId);


                GameObject infoRender = GameObject.Instantiate(rewardRender);
                infoRender.transform.parent = personalRewardsTable.transform;
                infoRender.transform.localPosition = Vector3.zero;
                infoRender.transform.localScale = Vector3.one;
                infoRender.SetActive(true);

                RewardRender render = infoRender.GetComponent<RewardRender>();

                SystemMessage.ItemReward itemReward = new SystemMessage.ItemReward();

                // The id is taken from the looked-up item info, so the lookup must succeed for
                // this line to run.
                itemReward.internalID = info.internalId;
                itemReward.amount = count;

                render.Feed(itemReward);


                rewardsrenders.Add(render);

            }
        }


        personalRewardsTable.Reposition();
    }

    /// <summary>
    /// Unity's Destroy takes effect later. Unparenting and deactivating first takes each render out
    /// of its table at once, so a reposition during the same frame skips it.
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

        foreach (RewardRender render in rewardsrenders)
        {
            render.transform.parent = null;
            render.gameObject.SetActive(false);
            GameObject.Destroy(render.gameObject);
        }
        rewardsrenders.Clear();
    }

    /// <summary>
    /// Called after UpdateUI has already requested repositions, so these handlers catch the
    /// resulting layout passes.
    /// </summary>
    virtual protected void AddEventHandlers()
    {
        allianceRewardsTable.onReposition += HandleAllianceRewardsTableReposition;
        outerTable.onReposition += HandleRewardsContentTableReposition;
        personalRewardsTable.onReposition += HandlePersonalRewardsTableReposition;
    }

    private void RemoveEventHandlers()
    {
        allianceRewardsTable.onReposition = null;
        outerTable.onReposition = null;
    }

    /// <summary>
    /// Each reposition handler removes itself before requesting another layout pass, so it runs
    /// once per show instead of looping on its own reposition.
    /// </summary>
    void HandlePersonalRewardsTableReposition()
    {
        personalRewardsTable.onReposition -= HandlePersonalRewardsTableReposition;
        personalRewardsTable.repositionNow = true;
    }

    protected void HandleAllianceRewardsTableReposition() {
        allianceRewardsTable.onReposition -= HandleAllianceRewardsTableReposition;
        allianceRewardsTable.repositionNow = true;
    }

    #region Action
    protected void HandleBackBtnClick() {
        UIManager.inst.BackToPreDlg(null, null);
    }

    protected void HandleCloseBtnClick() {
        UIManager.inst.CloseDlg(null);
    }

    public void OnAchievementBtnClicked()
    {
        UIManager.inst.CloseAllPopup();
        ValhallaPayload.Instance.OpenValhallaFunction("Valhalla/ValhallaAchievementDlg");
    }

    #endregion


    #region UI Event(s)

    /// <summary>
    /// The outer table's follow-up layout is deferred through Utils.ExecuteAtTheEndOfFrame instead
    /// of being set directly.
    /// </summary>
    protected void HandleRewardsContentTableReposition() {
        outerTable.onReposition -= HandleRewardsContentTableReposition;
        Utils.ExecuteAtTheEndOfFrame(RepositionContentTable);
    }

    void RepositionContentTable() {
        outerTable.repositionNow = true;
    }

    /// <summary>
    /// The button is disabled and the timer cancelled first; otherwise the next tick would
    /// re-enable the button while the request is in flight.
    /// </summary>
    protected void HandleReceiveBtnClick() {
        collectBtn.isEnabled = false;
        CancelInvoke();

        PlayerData.inst.mail.API.GainAttachment((int)maildata.category, maildata.mailID, GainAttachmentCallBack);
    }

    /// <summary>
    /// On failure nothing is changed, so the button stays disabled and the timer stays stopped for
    /// this show.
    /// </summary>
    private void GainAttachmentCallBack(bool ok, object obj) {
        if (ok) {
            maildata.attachment_status = (int)Mail.ATTACHMENT_STATUS.Received;
            UpdateReceiveTime();
            CollectRewards();
        }
    }

    /// <summary>
    /// Reads the same attachment table as UpdatePersonalReward. Items with a count of zero or less
    /// are left out of the animation.
    /// </summary>
    private void CollectRewards() {
        var gainHash = param.mail.data["attachment"] as Hashtable;
        if (gainHash == null) return;
        var jsonString = Utils.Object2Json(gainHash);
        var rewards = JsonReader.Deserialize<RewardData>(jsonString);

        List<IconData> data = new List<IconData>();

        if (rewards.item != null) {

            RewardsCollectionAnimator.Instance.Clear();

            foreach(KeyValuePair<string, int> item in rewards.item)
            {
                long internalId = 0L;
                DB.DatabaseTools.UpdateData(item.Key, ref internalId);
                int count = item.Value;

                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(internalId);

                ItemRewardInfo.Data itemData = new ItemRewardInfo.Data();
                itemData.icon = info.ImagePath;
                itemData.count = count;

                if (itemData.count > 0)
                {
                    RewardsCollectionAnimator.Instance.items.Add(itemData);
                }
            }

            // The valor coin entry is added whatever its amount, but only when the attachment has
            // an item list.
            ItemRewardInfo.Data dataitem = new ItemRewardInfo.Data();
            dataitem.count = valorCoin;
            dataitem.icon = ValhallaPayload.Instance.ValorCoinImagePath;
            RewardsCollectionAnimator.Instance.items.Add(dataitem);

            RewardsCollectionAnimator.Instance.CollectItems(false);
            RewardsCollectionAnimator.Instance.CollectResource(false);
        }

    }

    protected void HandleContactBtnClick() {
        Utils.PopUpCommingSoon();
    }
    #endregion

    /// <summary>
    /// Awards are set by key so they are never added twice, since Dictionary.Add throws on a
    /// duplicate key. Every show writes the current amounts into the dictionary.
    /// </summary>
    private void InitAllianceRewards()
    {
        allianceAwards[ValhallaRewardType.Prestige] = prestige;
        allianceAwards[ValhallaRewardType.Crystal] = sacrificeCrystal;
    }

    /// <summary>
    /// Sets by key, as in InitAllianceRewards, so repeated shows overwrite the amount.
    /// </summary>
    private void InitPersonalRewards()
    {
        PersonalAwards[ValhallaRewardType.ValorCoin] = valorCoin;
    }


    #region Overrides
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Without a data table the popup stops here. No renders are built, no timer starts and no
        // handlers are attached.
        Hashtable hashtable = param.hashtable["data"] as Hashtable;

        if (hashtable == null)
        {
            return;
        }

        if (hashtable.ContainsKey("prestige"))
        {
            DB.DatabaseTools.UpdateData(hashtable, "prestige", ref prestige);
        }

        if (hashtable.ContainsKey("sacrifice_crystal"))
        {
            DB.DatabaseTools.UpdateData(hashtable, "sacrifice_crystal", ref sacrificeCrystal);
        }

        if (hashtable.ContainsKey("valor_coin"))
        {
            DB.DatabaseTools.UpdateData(hashtable, "valor_coin", ref valorCoin);
        }

        InitAllianceRewards();
        InitPersonalRewards();

        UpdateUI();
        AddEventHandlers();
    }

    public override void OnHide(UIControler.UIParameter orgParam) {
        base.OnHide(orgParam);
        Clean();
        RemoveEventHandlers();

        // Stops the receive-time timer; otherwise it keeps ticking while the popup is hidden.
        CancelInvoke();
    }
    #endregion
}
