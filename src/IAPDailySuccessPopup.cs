/*
 * Shows the success mail for a daily purchase package, listing its item rewards and, for eligible
 * builds, a subscription section. OnShow caches the mail's data table and turns its "rewards" and
 * "subRewards" entries into item maps. UpdateItems then shows or hides the subscription block and
 * adds one render per item to the matching table. Reposition handlers chain the layout from the
 * rewards tables out to the content table. OnHide detaches handlers and destroys the renders.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UI;

public class IAPDailySuccessPopup : BaseReportPopup
{
    public UITable rewardsTable;
    public UITable rewardsContentTable;
    public UITable subRewardsTable;
    public UITable subscribeTable;
    public UITable contentTable;
    public UITable messageTable;
    public GameObject rewardRender;
    public UILabel messageLabel;
    public UILabel subscribeLabel;
    public UILabel subBtnLabel;
    public UIButton subscribeButton;

    private const string GOOGLE_CHANEL = "google";

    /// <summary>
    /// The mail's data table, kept for the subscription text key and cleared in Clean.
    /// </summary>
    private System.Collections.Hashtable cachedTable;
    private List<RewardRender> rewardsrenders = new List<RewardRender>();
    /// <summary>
    /// Deserialized rewards; these are not reset in Clean, so a later mail without "rewards" keeps
    /// the earlier values.
    /// </summary>
    private IAPDailySuccessPopup.IAPDailySuccessData iapdDailyRewards;
    private IAPDailySuccessPopup.IAPDailySuccessData iapDailySubRewards;

    public class IAPDailySuccessData
    {
        public Dictionary<string, int> items = new Dictionary<string, int>();
    }

    /// <summary>
    /// Based only on the mail type, not on a live subscription check.
    /// </summary>
    private bool hasSubscribed
    {
        get
        {
            return maildata.type == MailType.MAIL_TYPE_SYSTEM_PAYMENT_DAILY_PACKAGE_WITH_SUBSCRIPTION_SUCCESS;
        }
    }

    #region UI
    void UpdateUI()
    {
        UpdateMessage();
        UpdateReward();
    }

    void UpdateMessage()
    {
        messageLabel.text = maildata.GetBodyString();
    }

    void UpdateReward()
    {
        UpdateItems();
    }

    void UpdateItems()
    {
        if (SubscriptionSystem.Instance.OpenSubscribe)
        {
            // The subscription block is shown only on the google channel, iPhone or the editors.
            // On other platforms its active state is left as the prefab or an earlier show set it.
            if (CustomDefine.GetChannel() == GOOGLE_CHANEL ||
                Application.platform == RuntimePlatform.IPhonePlayer ||
                Application.platform == RuntimePlatform.OSXEditor ||
                Application.platform == RuntimePlatform.WindowsEditor)
            {
                subscribeTable.gameObject.SetActive(true);
                // Here cachedTable must contain "subKey"; a missing key makes ToString throw on
                // null.
                subscribeLabel.text = Utils.XLAT(cachedTable["subKey"].ToString());

                if (hasSubscribed)
                {
                    subscribeButton.gameObject.SetActive(false);
                    subRewardsTable.gameObject.SetActive(true);
                    if (iapDailySubRewards != null)
                    {
                        UpdateRewardsItems(iapDailySubRewards, subRewardsTable);
                    }
                }
                else
                {
                    subscribeButton.gameObject.SetActive(true);
                    subRewardsTable.gameObject.SetActive(false);
                    subBtnLabel.text = Utils.XLAT("id_uppercase_subscribe");
                }
            }
        }
        else
        {
            subscribeTable.gameObject.SetActive(false);
        }

        if (iapdDailyRewards != null)
        {
            UpdateRewardsItems(iapdDailyRewards, rewardsTable);
        }
        
    }

    /// <summary>
    /// Adds one render per entry under the given table; NGUITools.AddChild parents each new
    /// instance to that table. The key is converted straight into the reward's internal id.
    /// </summary>
    void UpdateRewardsItems(IAPDailySuccessData data, UITable parent)
    {
        foreach (KeyValuePair<string, int> item in data.items)
        {
            GameObject itemObj = NGUITools.AddChild(parent.gameObject, rewardRender);
            itemObj.SetActive(true);

            RewardRender render = itemObj.GetComponent<RewardRender>();

            SystemMessage.ItemReward itemInfo = new SystemMessage.ItemReward();

            DB.DatabaseTools.UpdateData(item.Key, ref itemInfo.internalID);

            itemInfo.amount = item.Value;

            render.Feed(itemInfo);


            rewardsrenders.Add(render);
        }
    }
    #endregion

    private void Clean() {
        foreach (RewardRender render in rewardsrenders) {
            GameObject.Destroy(render.gameObject);
        }

        // Releasing the cached table means a later UpdateItems needs a new OnShow to set it again.
        cachedTable = null;
        rewardsrenders.Clear();
    }


    #region Eventhandlers
    virtual protected void AddEventHandlers()
    {
        rewardsTable.onReposition += HandleRewardsTableReposition;
        rewardsContentTable.onReposition += HandleRewardsContentTableReposition;
        subRewardsTable.onReposition += HandleSubRewardsTableReposition;
    }

    /// <summary>
    /// Setting onReposition to null removes every subscriber, not just this popup's.
    /// subRewardsTable is not cleared here.
    /// </summary>
    private void RemoveEventHandlers()
    {
        rewardsTable.onReposition = null;
        rewardsContentTable.onReposition = null;
    }

    /// <summary>
    /// The sub rewards table runs its handler once and then lays out the subscribe table around it.
    /// </summary>
    void HandleSubRewardsTableReposition()
    {
        subRewardsTable.onReposition -= HandleSubRewardsTableReposition;
        subscribeTable.repositionNow = true;
    }

    /// <summary>
    /// The rewards table lays out first, then asks the rewards content table to follow, which in
    /// turn defers the outer content table.
    /// </summary>
    protected void HandleRewardsTableReposition()
    {
        rewardsTable.onReposition -= HandleRewardsTableReposition;
        rewardsContentTable.repositionNow = true;
    }

    protected void HandleRewardsContentTableReposition()
    {
        rewardsContentTable.onReposition -= HandleRewardsContentTableReposition;
        Utils.ExecuteAtTheEndOfFrame(RepositionContentTable);
    }
    #endregion

    #region Action
    public void OnSubscribeBtnPressed()
    {
        UIManager.inst.OpenPopup("SubscibePopup");
    }

    void RepositionContentTable()
    {
        contentTable.repositionNow = true;
    }
    #endregion

    /// <summary>
    /// The raw value under key is wrapped as "items" so it matches the shape of
    /// IAPDailySuccessData. For example, {"rewards":{"k":2}} becomes {"items":{"k":2}}, giving
    /// items["k"] = 2.
    /// </summary>
    private void DeserializeDailyRewards(out IAPDailySuccessData rewards, Hashtable hash, string key)
    {
        var rewardsHash = new Hashtable();
        rewardsHash.Add("items", hash[key]);
        var jsonString = Utils.Object2Json(rewardsHash);
        rewards = JsonReader.Deserialize<IAPDailySuccessData>(jsonString);
    }

    #region Overrides
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        cachedTable = param.hashtable["data"] as System.Collections.Hashtable;

        if (cachedTable == null)
        {
            return;
        }

        if (cachedTable.ContainsKey("rewards"))
        {
            // Sub rewards are read only when "rewards" is also present; otherwise both fields keep
            // their earlier values.
            if (cachedTable.ContainsKey("subRewards"))
            {
                DeserializeDailyRewards(out iapDailySubRewards, cachedTable, "subRewards");
            }

            DeserializeDailyRewards(out iapdDailyRewards, cachedTable, "rewards");
        }

        UpdateUI();
        AddEventHandlers();
    }

    public override void OnHide(UIControler.UIParameter orgParam) {
        base.OnHide(orgParam);
        RemoveEventHandlers();

        CancelInvoke();
        // Clean runs after the handlers are detached, so destroying the renders does not trigger
        // reposition callbacks from this popup.
        Clean();
    }
    #endregion
}
