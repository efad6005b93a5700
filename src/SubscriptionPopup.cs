/*
 * Drives the subscription popup: OnShow registers for the subscription update event and the
 * per-second tick, then calls _OnShow to fill the panel, and OnHide removes both listeners again.
 * _OnShow runs the one-time setup of localized text and button handlers on first display. It then
 * switches between the started and not-started groups. For an active subscription it starts a
 * coroutine that waits for the payment layer before choosing between the unsubscribe and resume
 * buttons. Reward icons and benefit rows are built from the current SubscriptionInfo only while
 * their tables are empty, so repeated refreshes keep the existing rows. Button clicks forward to
 * SubscriptionSystem.Instance, whose update event calls back into _OnShow through OnUpdate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Ixnelix;
using System;
using UI;

using System.Text.RegularExpressions;
using I2.Loc;

public class SubscriptionPopup : Popup
{
    #region Define
    private const string gifticon = "Texture/ItemIcons/item_month_card_gift";
    private const string dockicon = "Texture/GUI_Textures/dock-1";
    private const string headericon = "Texture/GUI_Textures/month_card_top_banner";
    private const string goldicon = "Texture/BuildingConstruction/gold_coin";
    //serialize fileds
    private int curProsperity;
    public UIButton collectBtn;
    public UILabel refreshTime;
    public UILabel remainingDay;
    public IconListComponent ilc;
    public UITexture dock;
    public UITexture header;
    public GameObject activeGroup;
    public GameObject inactiveGroup;

    public GameObject hinteffect;

    public UIButton closeButton;

    public UIButton cancelButton;
    public UIButton subscribeButton;
    public UIButton resumeButton;
    public UIButton collectButton;

    public UIButton webPrivacyPolicy;
    public UIButton servicePrivacyPolicy;
    public UIButton dailyPackageButton;

    public HelpBtnComponent helpButton;

    public UITable benefitTable;
    public GameObject benefitTemplate;

    public UITable itemTable;
    public GameObject itemTemplate;

    //localize items
    [Header("localize")]
    public UILabel Title;
    public UILabel daily_delivery;
    public UILabel cancellabel;//Function variable -> [Unsubscribe]
    public UILabel subscribelabel;
    public UILabel collectlabel;
    public UILabel resumelabel;
    public UILabel expirelabel;
    public UILabel costlabel;

    public UILabel awardDiscription;
    public UILabel checkDiscription;

    public UILabel _labelDescription;

    public UILabel urlLabel;

    /// <summary>
    /// Guards _InitLocalize and _InitDelegate so they run on the first show only. Without it, every
    /// refresh would re-add the privacy-policy handlers, which are added without clearing their
    /// lists first.
    /// </summary>
    bool OnceInited = false; //do something once when it first show

    int curLevel = 4;
    List<int> separator = new List<int>();
    #endregion


    #region Facility
    /// <summary>
    /// collectSubscription returns without sending a request when CanCollect is false, so a click
    /// after today's reward was taken does nothing.
    /// </summary>
    public void OnCollectButtonClicked()
    {
        SubscriptionSystem.Instance.collectSubscription();
    }

    /// <summary>
    /// Rebuilds the panel state from SubscriptionSystem. It is called from OnShow, from the update
    /// event through OnUpdate and from OnDBChanged, so every step here must be safe to repeat.
    /// </summary>
    private void _OnShow()
    {
        if (!OnceInited)
        {
            _InitLocalize();
            _InitDelegate();
            OnceInited = true;
        }

        // Started comes from the server's is_subscribed number (any non-zero value), while active
        // compares the expiration time with server time, so a started subscription shows the
        // active group with the resume button once it has expired.
        bool hasStarted = SubscriptionSystem.Instance.HasStarted();
        activeGroup.SetActive(hasStarted);
        inactiveGroup.SetActive(!hasStarted);

        if (hasStarted)
        {
            bool active = SubscriptionSystem.Instance.IsActive();
            Debug.Log(string.Format("{0} subscription refresh panel called,active {1}", Time.time, active));
            // This cancel/resume choice is provisional: for an active subscription
            // UpdateResumeButton may flip it once the platform reports whether the product renews.
            NGUITools.SetActive(cancelButton.gameObject, active);
            NGUITools.SetActive(resumeButton.gameObject, !active);
            if (active)
            {
                // Stops any earlier check before starting a new one, so repeated refreshes leave
                // at most one UpdateResumeButton running.
                ClearCoroutine();
                _checkSubscription = StartCoroutine(UpdateResumeButton());
            }

            if (active)
            {
                // Claim is enabled only while active and when the last reward time does not fall
                // on the current server day.
                collectBtn.isEnabled = SubscriptionSystem.Instance.CanCollect();
            }
            else
            {
                collectBtn.isEnabled = false;
            }
        }

        // dailyPackageButton is optional; when present it is disabled exactly while the daily
        // recharge package switch is off.
        if (dailyPackageButton != null)
        {
            if (IAPDailyRechargePackagePayload.Instance.IsSwitchOff)
            {
                dailyPackageButton.isEnabled = false;
            }
            else
            {
                dailyPackageButton.isEnabled = true;
            }
        }

        separator.Clear();
        // GetSubInfo uses the package reported by the server, falling back to the first configured
        // subscription.
        var info2 = SubscriptionSystem.Instance.GetSubInfo();
        List<IconData> datas = new List<IconData>();
        {
            // Rows are created only into an empty table, so the rewards shown stay those of the
            // first display even if the current package changes later.
            if (itemTable.GetChildList().Count <= 0)
            {
                foreach (KeyValuePair<long, int> pair in info2.rewards)
                {
                    int count = pair.Value;
                    ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(pair.Key);
                    // Each icon shows the item image with the count as its only text. The item's
                    // internal id is kept in Data so the click and press handlers can look up the
                    // tip.
                    IconData data = new IconData(item.ImagePath , new string[] { count.ToString() });
                    data.Data = item.internalId;
                    GameObject go = NGUITools.AddChild(itemTable.gameObject, itemTemplate);
                    if (go)
                    {
                        NGUITools.SetActive(go, true);
                        Icon icon = go.GetComponent<Icon>();
                        icon.StopAutoFillName();
                        icon.FeedData(data);
                        icon.OnIconClickDelegate = OnIconClick;
                        icon.OnIconPressDelegate = OnIconPress;
                        icon.OnIconRelaseDelegate = OnIconRelease;
                    }
                }

                // Lays out the children added in the loop above.
                itemTable.Reposition();
            }

        }
        {
            if (benefitTable.GetChildList().Count <= 0)
            {
                foreach (KeyValuePair<long, float> pair in info2.benefits)
                {
                    float value = pair.Value;
                    PropertyDefinition prop = ConfigManager.inst.DB_Properties[pair.Key];
                    GameObject go = NGUITools.AddChild(benefitTable.gameObject, benefitTemplate);
                    if (go)
                    {
                        NGUITools.SetActive(go, true);
                        BenefitItemRenderer bir = go.GetComponent<BenefitItemRenderer>();
                        bir.UseTargetImage = false;
                        // Value, label and sign all use DESC_COLOR, and the negative flag comes
                        // from the property definition itself.
                        bir.SetData(value, prop, prop.IsNegative, BenefitItemRenderer.DESC_COLOR, BenefitItemRenderer.DESC_COLOR, BenefitItemRenderer.DESC_COLOR);
                    }
                }
                benefitTable.Reposition();
            }
        }

        UpdateTime(0);
    }

    /// <summary>
    /// Fills the static labels once. The price and remaining-day text therefore reflect the state
    /// at first display and are not refreshed by later _OnShow calls.
    /// </summary>
    private void _InitLocalize()
    {
        SubscriptionInfo info = SubscriptionSystem.Instance.GetSubInfo();

        Title.text = Utils.XLAT("daily_delivery_uppercase_subscription");
        daily_delivery.text = Utils.XLAT("daily_delivery_subscription_daily_rewards");
        // The config pay_id is mapped to the platform product id before PaymentManager is asked
        // for the localized price.
        string payId = SubscriptionSystem.Instance.GetProductID(info.pay_id);
        string price = PaymentManager.Instance.GetFormattedPrice(payId, info.pay_id);
        string cost = string.Format(Utils.XLAT("daily_delivery_subscription_cost_num"), price);
        costlabel.text = cost;
        cancellabel.text = Utils.XLAT("id_uppercase_unsubscribe");
        subscribelabel.text = Utils.XLAT("id_uppercase_subscribe");
        collectlabel.text = Utils.XLAT("id_uppercase_claim");
        resumelabel.text = Utils.XLAT("daily_delivery_subscription_restore_button");
        awardDiscription.text = Utils.XLAT("iap_daily_gift_pack_bonus_description");
        checkDiscription.text = Utils.XLAT("iap_daily_gift_pack_bonus_name");
        // RemainDays counts whole days left, floored and clamped at zero. With 129600 seconds left
        // it gives 1. With under 86400 seconds it gives 0, so the expiry tip is hidden on the last
        // partial day and after expiry.
        int remainDays = SubscriptionSystem.Instance.RemainDays();
        if(remainDays > 0)
        {
            expirelabel.gameObject.SetActive(true);
            string finish = string.Format(Utils.XLAT("daily_delivery_subscription_finish_tip"), SubscriptionSystem.Instance.RemainDays());
            expirelabel.text = finish;
        }
        else
        {
            expirelabel.gameObject.SetActive(false);
        }



        if (_labelDescription)
        {

            string description = string.Empty;
            // In the editor the text is built from the apple help key, with "0" and the reward
            // list as arguments; on devices the plain help key is used.
            if (Application.isEditor)
            {
                string rewards = SubscriptionSystem.GetRewardsContent(info);
                description = Utils.XLAT("help_subscription_apple_description", "0",rewards);
            }
            else
            { 
                description = ScriptLocalization.Get("help_subscription_description");
            }

            //match url serial
            string pattern = @"(http|ftp|https):\/\/([\w_-]+(?:(?:\.[\w_-]+)+))([\w.,@?^=%&:/~+#-]*[\w@?^=%&/~+#-])?";  //match url regular expression
             
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
            Match matches = regex.Match(description);
            if (matches.Success)
            {
                GroupCollection groups = matches.Groups;

                if (groups.Count > 0)
                {
                    // Group 0 holds the whole first matched address.
                    string url = groups[0].Value;

                    // Wraps the address in NGUI url and underline tags so OnOpenURL can find it by
                    // touch position. The Replace below writes this text in place of each match.
                    url = @"[url="+url+@"][u]"+url+@"[/u][/url]";

                    //replace url
                    description = regex.Replace(description, url);
                }

                //replace match url address[url][u]address[/u][/url]
            }

            _labelDescription.text = description;
        }

        if (helpButton != null)
        {
            // helpButton is optional; its id matches the one OnCancelSubscribe opens.
            helpButton.ID = GetHelpButtonID();
        }
    }

    string GetHelpButtonID()
    {
        return "help_subscription";
    }


    /// <summary>
    /// Unsubscribe cancels nothing here; it opens the subscription help popup.
    /// </summary>
    void OnCancelSubscribe()
    {
        UIManager.inst.OpenPopup("HelpPopup", new HelpPopup.Parameter() { id = GetHelpButtonID() });
    }


    /// <summary>
    /// Each main button's onClick list is cleared before its handler is added, so only this popup's
    /// handler runs. The two privacy-policy buttons are added to without clearing.
    /// </summary>
    void _InitDelegate()
    {
        closeButton.onClick.Clear();
        EventDelegate.Add(closeButton.onClick, new EventDelegate.Callback(() =>
        {
            UIManager.inst.CloseTopPopup(null);
        }));

        cancelButton.onClick.Clear();
        EventDelegate.Add(cancelButton.onClick, new EventDelegate.Callback(OnCancelSubscribe));

        collectBtn.onClick.Clear();
        EventDelegate.Add(collectBtn.onClick, new EventDelegate.Callback(() =>
        {
            SubscriptionSystem.Instance.collectSubscription();
        }));

        subscribeButton.onClick.Clear();
        EventDelegate.Add(subscribeButton.onClick, new EventDelegate.Callback(() =>
        {
            SubscriptionSystem.Instance.activateSubscription();
        }));

        resumeButton.onClick.Clear();
        EventDelegate.Add(resumeButton.onClick, new EventDelegate.Callback(() =>
        {
            SubscriptionSystem.Instance.resumeSubscription();
        }));

       

        EventDelegate.Add(webPrivacyPolicy.onClick, new EventDelegate.Callback(() =>
        {
            Application.OpenURL("http://www.publisher.example/privacy_policy/");
		}));


        // servicePrivacyPolicy is optional. urlLabel shows the same address the click opens, and
        // CustomDefine.IsiOSCNDefine picks which of the two addresses both use.
        if (servicePrivacyPolicy != null)
        {

             string str = "[u]" + "http://game.example/terms-of-service/" + "[/u]";

            if (CustomDefine.IsiOSCNDefine()) {
                str = "[u]" + "http://www.studio.example/agreement" + "[/u]";
            }
            urlLabel.text = str;
            EventDelegate.Add(servicePrivacyPolicy.onClick, new EventDelegate.Callback(() =>
            {
                if (CustomDefine.IsiOSCNDefine())
                {
						Application.OpenURL("http://www.studio.example/agreement");
                }
                else {
						Application.OpenURL("http://game.example/terms-of-service/");
                }
                 
            }));
        }
    }


    void OnUpdate()
    {
        _OnShow();
    }

    void UpdateTime(int obj)
    {
        int second = NetServerTime.inst.TodayLeftTimeUTC();
    }

    /// <summary>
    /// Refreshes only for changes to the current player's own record.
    /// </summary>
    void OnDBChanged(long uid)
    {
        if (uid == PlayerData.inst.uid)
            _OnShow();
    }
    #endregion


    #region Override
    /// <summary>
    /// Opens the address under the last UICamera hit on the description label, and only when a
    /// non-empty one is found there, as produced by the tags added in _InitLocalize.
    /// </summary>
    public void OnOpenURL()
    {
        string url = _labelDescription.GetUrlAtPosition(UICamera.lastHit.point);
        if(!string.IsNullOrEmpty(url))
            Application.OpenURL(url);
    }

    /// <summary>
    /// The update listener is registered before the first refresh so that later subscription
    /// changes re-run _OnShow.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        SubscriptionEvents.updateEvent.AddListener(OnUpdate);
        _OnShow();
        Oscillator.Instance.secondEvent += UpdateTime;
        Utils.RecordPopupId(ID);

        BuilderFactory.Instance.Build(header, "Texture/GUI_Textures/npc_auction", null);
    }

    /// <summary>
    /// Undoes the registrations made in OnShow. The IsAvailable check allows hiding after the
    /// Oscillator singleton is already gone.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= UpdateTime;
        SubscriptionEvents.updateEvent.RemoveListener(OnUpdate);
        Utils.SetPopupLevel(ID);
    }

    /// <summary>
    /// Yields one frame at a time until the payment layer can check subscriptions. It then shows
    /// Unsubscribe when the platform says the product renews, and Resume otherwise. With no info or
    /// an empty pay_id, the buttons keep the state _OnShow set.
    /// </summary>
    IEnumerator UpdateResumeButton()
    {
        SubscriptionInfo info = SubscriptionSystem.Instance.GetSubInfo();
        if (info != null)
        {
            while (!IxnelixPayment.Instance.CanCheckSubs())
                yield return null;
            if (!string.IsNullOrEmpty(info.pay_id))
            {
                string platformProductId = SubscriptionSystem.Instance.GetProductID(info.pay_id);
                bool renew = IxnelixPayment.Instance.GetSubsRenewing(platformProductId);
                Debug.Log(string.Format("{0} subscription renew called,renew result is {1}", Time.time, renew));
                NGUITools.SetActive(cancelButton.gameObject, renew);
                NGUITools.SetActive(resumeButton.gameObject, !renew);
            }
        }
    }

    /// <summary>
    /// When exactly two ids are recorded in popupIDs, each is closed and the subscription popup is
    /// opened again beneath the daily recharge popup; otherwise only the recharge popup opens. The
    /// loop ends only if ClosePopup removes the closed id from popupIDs.
    /// </summary>
    public void OnDailyRewardsBtnPressed()
    {
        var pids = IAPDailyRechargePackagePayload.Instance.popupIDs;
        bool reopen = false;
        if (pids.Count == 2)
        {
            while(pids.Count > 0)
            {
                UIManager.inst.ClosePopup(pids[0]);
            }
            reopen = true;
        }

        if (reopen)
        {
            UIManager.inst.OpenPopup("SubscibePopup");
            UIManager.inst.OpenPopup("IAP/IAPDailyRechargePopup");
        }
        else
        {
            UIManager.inst.OpenPopup("IAP/IAPDailyRechargePopup");
        }
    }
    #endregion


    /// <summary>
    /// Handle of the running UpdateResumeButton, kept so ClearCoroutine can stop it before a new
    /// one starts.
    /// </summary>
    Coroutine _checkSubscription;
    void ClearCoroutine()
    {
        if(_checkSubscription != null)
        {
            StopCoroutine(_checkSubscription);
            _checkSubscription = null;
        }
    }

    /// <summary>
    /// Shows the item tip at once at the icon's border, using the internal id stored in _OnShow.
    /// </summary>
    void OnIconClick(Icon icon)
    {
        IconData data = icon.data as IconData;
        if (data != null)
        {
            long itemInternalId = (long)data.Data;
            Utils.ShowItemTip(itemInternalId, icon.mBorder);
        }
    }

    /// <summary>
    /// Same lookup as OnIconClick, but the tip is shown after a delay; OnIconRelease cancels it.
    /// </summary>
    void OnIconPress(Icon icon)
    {
        IconData data = icon.data as IconData;
        if (data != null)
        {
            long itemInternalId = (long)data.Data;
            Utils.DelayShowTip(itemInternalId, icon.mBorder);
        }
    }

    void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }
}
