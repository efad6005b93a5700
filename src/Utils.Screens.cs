using System;
using UI;

/// <summary>Opening the common screens: store, warnings, tips, plot text; clipboard and map refresh.</summary>
public static partial class Utils
{
    /// <summary>Id of the store popup last shown (RecordPopupId), until it hides (SetPopupLevel); -1 when none.</summary>
    static int _recordedPopupId = -1;

    /// <summary>
    /// Whether the gold store is offered. The client has it on every platform it runs on; buying
    /// itself goes through PaymentManager and its checks.
    /// </summary>
    public static bool IsIAPStoreEnabled
    {
        get { return true; }
    }

    /// <summary>Developer switch for extra checks and logs in quests and history screens.</summary>
    [DevSetting("Debug Test")]
    public static bool IsDebugTest = false;

    /// <summary>Opens the gold store (on a group, from a source, when the parameter says so).</summary>
    public static void ShowIAPStore(IAPStoreDialog.Parameter param = null)
    {
        if (IsIAPStoreEnabled)
            UIManager.inst.OpenDlg(UIManager.DialogType.IAPStoreDialog, param, true, true, true);
    }

    /// <summary>Opens the monthly special store.</summary>
    public static void ShowMonthlySpecialStore(IAPStoreMonthlySpecialDlg.Parameter param)
    {
        UIManager.inst.OpenDlg("IAP/IAPStoreMonthlySpecialDlg", param, true, true, true);
    }

    /// <summary>
    /// The month card: while it runs and today's award is not taken, collects the award
    /// (Player:monthCardRewards); else opens the monthly special store, which sells the card.
    /// </summary>
    public static void ShowMonthCardPopup()
    {
        DB.MonthCardData card = DB.DBManager.inst.DB_MonthCard.Get(PlayerData.inst.uid);
        if (card != null && NetServerTime.inst.UpdateTime < card.expiration_date && !NetServerTime.inst.IsToday(card.last_award_time))
        {
            MessageHub.inst.GetPortByAction(PortType.Player_MONTHCARD_REWARDS).SendRequest(null, null, true);
            return;
        }
        ShowMonthlySpecialStore(new IAPStoreMonthlySpecialDlg.Parameter { enterSource = "MonthCard" });
    }

    /// <summary>Opens the artifact shop, where the player buys time-limited artifacts (after the artifact sale data loaded).</summary>
    public static void ShowArtifactBuyInventory()
    {
        UIManager.inst.OpenDlg("Artifact/ArtifactSaleStoreDlg", null, true, true, true);
    }

    /// <summary>The first purchasable package in recommendation order, or null.</summary>
    public static IAPStorePackage GetRecommendedIAPStorePackageByPolicty()
    {
        var packages = IAPStorePackagePayload.Instance.GetRecommondedPackages();
        return packages.Count > 0 ? packages[0] : null;
    }

    /// <summary>Offers the recommended package, or opens the store when there is none.</summary>
    public static void ShowRecommendIAPPackagePopupByPolicy()
    {
        IAPStorePackage package = GetRecommendedIAPStorePackageByPolicty();
        if (package == null)
        {
            ShowIAPStore();
            return;
        }
        IAPStorePackagePayload.Instance.RecommendedPackage = package;
        UIManager.inst.OpenDlg("IAP/IAPRecommendedPackageDialog", new IAPRecommendedPackageDialog.Parameter { package = package }, true, true, true);
    }

    /// <summary>Tells the player the gold is short and offers the store.</summary>
    public static void ShowNotEnoughGoldTip()
    {
        UIManager.inst.ShowConfirmationBox(XLAT("id_uppercase_warning"), XLAT("toast_not_enough_gold"),
            XLAT("id_uppercase_confirm"), XLAT("id_uppercase_cancel"), ChooseConfirmationBox.ButtonState.OKAndCANCEL,
            () => ShowIAPStore());
    }

    public static void PopUpCommingSoon()
    {
        UIManager.inst.toast.Show(XLAT("id_coming_soon"));
    }

    /// <summary>A confirmation box with the content, the given buttons and the OK action.</summary>
    public static void ShowWarning(string content, ChooseConfirmationBox.ButtonState buttons, Action onOk, string title = null)
    {
        UIManager.inst.ShowConfirmationBox(title ?? XLAT("id_uppercase_warning"), content,
            XLAT("id_uppercase_confirm"), XLAT("id_uppercase_cancel"), buttons, onOk);
    }

    /// <summary>Toasts the text of a server error code ("exception_" + code).</summary>
    public static void ShowException(int errorCode)
    {
        UIManager.inst.toast.Show(XLAT("exception_" + errorCode));
    }

    /// <summary>Opens the plot text popup with a title key, a description key and a banner.</summary>
    public static void OpenGeneralPlotPopup(string titleKey, string descriptionKey, string bannerPath)
    {
        GeneralPlotInstructionPopup.Parameter param = new GeneralPlotInstructionPopup.Parameter();
        param.tile = XLAT(titleKey);
        param.description = XLAT(descriptionKey);
        param.bgPath = bannerPath;
        UIManager.inst.OpenPopup("General/GeneralPlotInstructionPopup", param);
    }

    /// <summary>Records the store popup now showing.</summary>
    public static void RecordPopupId(int popupId)
    {
        _recordedPopupId = popupId;
    }

    /// <summary>The store popup hides: it no longer counts as the one showing.</summary>
    public static void SetPopupLevel(int popupId)
    {
        if (_recordedPopupId == popupId)
            _recordedPopupId = -1;
    }

    public static void SetClipboardText(string text)
    {
        UniCopipe.Value = text ?? string.Empty;
    }

    /// <summary>Asks the server again for the world-map block around a location.</summary>
    public static void RefreshBlock(Coordinate location, Action<bool, object> callback = null)
    {
        MessageHub.inst.GetPortByAction(PortType.MAP_ENTER_KINGDOMBLOCK).SendRequest(
            Hash("k", location.K, "x", location.X, "y", location.Y), callback, false);
    }
}
