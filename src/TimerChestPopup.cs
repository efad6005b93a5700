/*
 * Shows a timed-chest popup with three parts: the gift item, a countdown that gates the claim
 * button, and a promotion section whose text, icon and button action come from a grab code.
 * OnCreate builds two tables keyed by the same three grab codes. OnShow reads a Parameter, fills
 * the gift widgets, runs RefreshCDTime and refreshGrab, then subscribes OnUpdate to the month-card
 * data event and the Oscillator tick; OnClose unsubscribes both. On each update, shouldRefreshGrab
 * decides whether to ask the manager for fresh grab data and rebuild the promotion. Claiming sends
 * an openTimerChest request and closes the popup, and the grab button runs the mapped action and
 * reports a BI event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;
using DB;
using I2.Loc;

public class TimerChestPopup : Popup
{
    /// <summary>
    /// The slot receives the grab code, so "month_card" yields
    /// "Texture/TimerChest/timer_chest_promotion_month_card".
    /// </summary>
    private const string promotionIconTemplate = "Texture/TimerChest/timer_chest_promotion_{0}";
    /// <summary>
    /// RefreshCDTime fills parameter "0" of this text with the formatted remaining time.
    /// </summary>
    private const string availableTime = "id_available_time";

    public UITexture giftIcon;
    public UILabel giftCount;
    public UILabel giftName;
    public UILabel giftDescription;
    public UILabel promotionName;
    public UILabel promotionDescription;
    public UITexture promotionIcon;
    public Transform border;
    public UITexture backgroud;
    public UILabel coldTime;
    public UIButton claimBtn;

    private TimerChestManager manager;

    /// <summary>
    /// Kept so the item tip handlers can show details for the displayed gift.
    /// </summary>
    private long giftId;
    /// <summary>
    /// Set only when refreshGrab gets a package group that still has an available package, and null
    /// otherwise; read by shouldRefreshGrab, GoToIAPStore and the BI payload.
    /// </summary>
    private IAPStorePackage iapPackage;
    /// <summary>
    /// Together with givenGiftCount, these are the fallback reward when OnOpenTimeChest cannot
    /// parse the server response.
    /// </summary>
    private ItemStaticInfo givenGiftInfo;
    private int givenGiftCount;
    private Dictionary<string, PromotionInfo> promotionInfoTable;

    private Dictionary<string, Action> grabMethodMap;
    private Action grabMethod;
    private string grabType;

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);

        // The entries are mutable objects, and refreshGrab overwrites their name and description
        // in place, so overwritten values persist into later refreshes of this popup.
        promotionInfoTable = new Dictionary<string, PromotionInfo>();
        promotionInfoTable.Add("month_card", new PromotionInfo { name = "timed_reward_daily_delivery_title", despriction = "timed_reward_daily_delivery_description" });
        promotionInfoTable.Add("iap_package", new PromotionInfo { name = string.Empty, despriction = string.Empty });
        promotionInfoTable.Add("artifact_limit", new PromotionInfo { name = "timed_reward_temp_artifact_title", despriction = "timed_reward_temp_artifact_description" });

        // refreshGrab indexes this map directly, so a grab code other than these three keys throws
        // KeyNotFoundException.
        grabMethodMap = new Dictionary<string, Action>();
        grabMethodMap.Add("month_card", GoToMonthCard);
        grabMethodMap.Add("iap_package", GoToIAPStore);
        grabMethodMap.Add("artifact_limit", GoToArtifactLimit);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // On any other parameter type this returns before manager is set or any event is
        // subscribed, which leaves the widgets unfilled.
        Parameter parameter = orgParam as Parameter;
        if (parameter == null)
        {
            return;
        }

        manager = parameter.manager;

        givenGiftInfo = ConfigManager.inst.DB_Items.GetItem(parameter.giftId);
        givenGiftCount = parameter.giftCount;
        giftId = parameter.giftId;

        // If the item id is unknown, the gift widgets keep their previous content.
        if (givenGiftInfo != null)
        {
            giftDescription.text = givenGiftInfo.LocDescription;
            giftCount.text = string.Format("X {0}", givenGiftCount);
            Utils.SetItemName(giftName, parameter.giftId);
            Utils.SetItemBackground(backgroud, parameter.giftId);
            BuilderFactory.Instance.HandyBuild(giftIcon, givenGiftInfo.ImagePath, null, true, false, string.Empty);
        }

        // Both calls read state set above: RefreshCDTime reads manager.leftTime, and refreshGrab
        // reads the grab map.
        RefreshCDTime();
        refreshGrab(parameter);

        // OnClose removes the same handlers, and removing a delegate that was never added is a
        // no-op, so an early return above is harmless there.
        DBManager.inst.DB_MonthCard.onDataUpdated += OnUpdate;
        Oscillator.Instance.updateEvent += OnUpdate;
    }

    public void OnItemClick()
    {
        Utils.ShowItemTip(giftId, border);
    }

    public void OnItemPress()
    {
        Utils.DelayShowTip(giftId, border);
    }

    public void OnItemRelease()
    {
        Utils.StopShowItemTip();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        DBManager.inst.DB_MonthCard.onDataUpdated -= OnUpdate;
        Oscillator.Instance.updateEvent -= OnUpdate;
    }

    void OnGrabDataChange()
    {
        // The manager supplies a new Parameter, and refreshGrab uses only its grabCode and
        // packageGroup.
        Parameter parameter = manager.UpdateGrab();
        refreshGrab(parameter);
    }

    /// <summary>
    /// Reacts only to data updates for the local player's uid.
    /// </summary>
    public void OnUpdate(long uid)
    {
        if (shouldRefreshGrab && uid == PlayerData.inst.uid)
        {
            OnGrabDataChange();
        }
    }

    /// <summary>
    /// The countdown text is refreshed on every tick, while the promotion is rebuilt only when
    /// shouldRefreshGrab holds.
    /// </summary>
    public void OnUpdate(double delta)
    {
        if(shouldRefreshGrab)
        {
            OnGrabDataChange();
        }
        RefreshCDTime();
    }

    public void OnUpdate()
    {
        if (shouldRefreshGrab)
        {
            OnGrabDataChange();
        }
    }

    /// <summary>
    /// True when the month-card promotion is shown and server time is at or before the card's
    /// expiration date (for example expiration 1000 and UpdateTime 900), or when the shown
    /// package's group no longer has an available package. Each read scans the available packages.
    /// </summary>
    private bool shouldRefreshGrab
    {
        get
        {
            MonthCardData monthCard = DBManager.inst.DB_MonthCard.Get(PlayerData.inst.uid);
            bool result = false;
            result |= (grabType == "month_card" && NetServerTime.inst.UpdateTime <= monthCard.expiration_date);
            result |= (iapPackage != null && GetPackageByGroup(iapPackage.group.id) == null);
            return result;
        }
    }

    private void RefreshCDTime()
    {
        // Any nonzero value, negative included, disables the claim button and shows the countdown.
        if (manager.leftTime != 0)
        {
            claimBtn.isEnabled = false;
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", Utils.FormatTime(manager.leftTime, false, false, true));
            coldTime.text = ScriptLocalization.GetWithPara(availableTime, para, true);
            coldTime.gameObject.SetActive(true);
        }
        else
        {
            coldTime.gameObject.SetActive(false);
            claimBtn.isEnabled = true;
        }
    }

    private void refreshGrab(Parameter grabData)
    {
        // Reset first so that grab data without a package group leaves no stale package behind.
        iapPackage = null;
        grabType = grabData.grabCode;
        grabMethod = grabMethodMap[grabType];

        if (grabData.packageGroup != null)
        {
            // The group name is stored as the key passed to ScriptLocalization.Get below, and it
            // is written into whichever entry the current grab code selects.
            promotionInfoTable[grabType].name = grabData.packageGroup.name;
            iapPackage = GetPackageByGroup(grabData.packageGroup.id);

            if (iapPackage != null)
            {
                promotionInfoTable[grabType].despriction = iapPackage.package.description;
            }
            else
            {
                promotionInfoTable[grabType].despriction = string.Empty;
            }
        }

        // Without a package group the stored values are used; for "iap_package" these start as
        // empty strings.
        promotionName.text = ScriptLocalization.Get(promotionInfoTable[grabType].name, true);
        promotionDescription.text = ScriptLocalization.Get(promotionInfoTable[grabType].despriction, true);
        BuilderFactory.Instance.HandyBuild(promotionIcon, string.Format(promotionIconTemplate, grabType), null, true, false, string.Empty);
    }

    /// <summary>
    /// Returns the first available package whose group id compares equal to groupId, or null when
    /// none matches.
    /// </summary>
    private IAPStorePackage GetPackageByGroup(string groupId)
    {
        IAPStorePackage package = null;
        List<IAPStorePackage> packages = IAPStorePackagePayload.Instance.GetAvailablePackages();
        foreach (var iapPackage in packages)
        {
            if (string.Compare(iapPackage.group.id, groupId) == 0)
            {
                package = iapPackage;
                break;
            }
        }
        return package;
    }

    void OnOpenTimeChest(bool result, object originParam)
    {
        // Only the first entry of the response table is read, with its key taken as the item id
        // and its value as the count; for example {"5001": "3"} rewards item 5001 with count 3.
        Hashtable data = originParam as Hashtable;
        if (result && data != null)
        {
            IDictionaryEnumerator enumerator = data.GetEnumerator();
            if (enumerator.MoveNext())
            {
                long item;
                long count;
                // If the key or value is missing or not numeric, the reward shown falls back to
                // the gift and count the popup displayed.
                if (!long.TryParse(enumerator.Key.ToString(), out item) || enumerator.Value == null || !long.TryParse(enumerator.Value.ToString(), out count))
                {
                    item = givenGiftInfo.internalId;
                    count = givenGiftCount;
                }

                ItemRewardInfo.Data rewarded = new ItemRewardInfo.Data();
                rewarded.count = count;
                rewarded.icon = ConfigManager.inst.DB_Items.GetItem(item).ImagePath;
                RewardsCollectionAnimator.Instance.Clear();
                RewardsCollectionAnimator.Instance.items.Add(rewarded);
                RewardsCollectionAnimator.Instance.CollectItems(true);

                AudioManager.Instance.PlaySound("sfx_harvest_timed_chest", false);
                // Runs only when the request succeeded with a non-empty table.
                manager.resetRefreshTime();
            }
        }
    }

    /// <summary>
    /// Key/value pair used in the grab_click BI payload.
    /// </summary>
    class GrabButtonClickBICell
    {
        public string key;
        public string value;
    }

    class GrabButtonClickBIItem
    {
        public GrabButtonClickBICell d_c1;
        public GrabButtonClickBICell d_c2;
    }

    /// <summary>
    /// Localization keys for a promotion's title and text.
    /// </summary>
    class PromotionInfo
    {
        public string name;
        public string despriction;
    }

    /// <summary>
    /// Builds the JSON before the editor check; nothing is sent in the editor, and outside it the
    /// event is sent only when the SDK reports itself installed.
    /// </summary>
    void PushGrabTypeBI()
    {
        GrabButtonClickBIItem stats = new GrabButtonClickBIItem();
        stats.d_c1 = new GrabButtonClickBICell();
        stats.d_c1.key = "package_id";
        // An empty id is sent when no package is attached.
        stats.d_c1.value = iapPackage != null ? iapPackage.id : string.Empty;
        stats.d_c2 = new GrabButtonClickBICell();
        stats.d_c2.key = "grab_type";
        stats.d_c2.value = grabType;
        string statsJson = Utils.Object2Json(stats);

        if (Application.isEditor) return;
        if (Funplus.FunplusSdk.Instance.IsSdkInstalled())
        {
            Funplus.FunplusBi.Instance.TraceEvent("grab_click", statsJson);
        }
    }

    public void OnRewardCollectButtonClick()
    {
        // The response arrives after the popup is closed below, so OnOpenTimeChest relies on this
        // instance's fields staying set.
        MessageHub.inst.GetPortByAction("Gift:openTimerChest").SendRequest(
            Utils.Hash(
                "uid", PlayerData.inst.uid
            ),
            OnOpenTimeChest, true);

        UIManager.inst.ClosePopup(ID);
    }
    
    public void OnGrabButtonClick()
    {
        OperationTrace.TraceClick(ClickArea.MonthCardTimerCheast);
        // Invokes the action that the last refreshGrab selected for the current grab code.
        grabMethod();
        PushGrabTypeBI();
    }

    /// <summary>
    /// Hands the opened dialog's name to the manager and sets its popupHiding flag.
    /// </summary>
    void registerDialogToManager(string openingDialog)
    {
        manager.openingDialog = openingDialog;
        manager.popupHiding = true;
    }

    private void GoToMonthCard()
    {
        Utils.ShowMonthCardPopup();
    }

    private void GoToIAPStore()
    {
        OperationTrace.TraceClickGetMoreButton(name);

        // When the group has no available package, the store opens without a group to focus.
        Utils.ShowIAPStore(new IAPStoreDialog.Parameter
        {
            groupId = iapPackage != null ? iapPackage.group.internalId.ToString() : null,
            enterSource = "TimerChestPopup"
        });

        // Registration happens only if the store dialog exists after ShowIAPStore, but the popup
        // closes in either case.
        Dialog dlg = UIManager.inst.GetDlg<Dialog>(UIManager.DialogType.IAPStoreDialog);
        if (dlg != null)
        {
            registerDialogToManager(UIManager.DialogType.IAPStoreDialog);
        }
        UIManager.inst.ClosePopup(ID);
    }

    private void GoToArtifactLimit()
    {
        // Registration and closing wait for this callback, which ignores its result flag.
        ArtifactSalePayload.Instance.ShowArtifactSaleStore((bool ret,object data)=>
        {
            var dlg = UIManager.inst.GetDlg<ArtifactSaleStoreDlg>( "Artifact/ArtifactSaleStoreDlg" );
            if( null != dlg )
            {
                registerDialogToManager( "Artifact/ArtifactSaleStoreDlg" );
            }
            UIManager.inst.ClosePopup(ID);
        });
    }

    /// <summary>
    /// Input for OnShow, also returned by manager.UpdateGrab; grabCode must be a key of
    /// grabMethodMap.
    /// </summary>
    public class Parameter : Popup.PopupParameter
    {
        public TimerChestManager manager;
        public long giftId;
        public int giftCount;
        public string grabCode;
        public IAPPackageGroupInfo packageGroup;
    }
}
