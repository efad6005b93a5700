/*
 * Hosts three tabbed pages for alliance chests, personal chests and a chest library, with red-dot
 * counters for unsent personal chests and unopened chests. OnShow subscribes to request observers,
 * a count push, the treasury count manager, the user chest table and the per-second tick, then
 * selects the tab from the parameter; OnHide removes the same subscriptions. Toggle changes call
 * UpdateUI, which shows the page for each toggled tab, points the help button at it and refreshes
 * the counters. Each event refreshes either the red dots or the page whose data changed.
 */
using UnityEngine;
using UI;

public class AllianceChestDialog : Dialog {

    public enum Page
    {
        AllianceChest,
        PersonalChest,
        ChestLibrary,
    }

    public class Parameter : Dialog.DialogParameter
    {
        public Page page = Page.AllianceChest;
    }

    [SerializeField]
    private AllianceChestPage _AllianceChestPage;
    [SerializeField]
    private PersonalChestPage _PersonalChestPage;
    [SerializeField] 
    private ChestLibraryPage _ChestLibraryPage;

    [SerializeField]
    private RedDotTipItem _UnsendPsersonalChestTipITem;
    [SerializeField]
    private RedDotTipItem _UnopenedChestTipITem;

    [SerializeField] 
    private UIToggle _ToggleAllianceChest;
    [SerializeField]
    private UIToggle _TogglePersonalChest;
    [SerializeField]
    private UIToggle _ToggleChestLibrary;
    [SerializeField]
    private HelpBtnComponent _helpBtnComponent;

    private int UnsendPersonalChestCount
    {
        get
        {
            // Recomputed from the user chest table on every read, for the current player's uid.
            return DB.DBManager.inst.DB_UserTreasureChest.GetAllCanSendUserChest(PlayerData.inst.uid);
        }
    }

    private int UnopenedChestCount
    {
        get
        {
            return AllianceTreasuryCountManager.Instance.UnOpenedChestCount;
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // Subscribed only when Oscillator.IsAvailable is true; OnHide applies the same check when
        // unsubscribing.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent += this.OnSecondTick;
        }

        RequestManager.inst.AddObserver("TreasuryVault:sendAllianceTreasury", OnRequestCallback);
        RequestManager.inst.AddObserver("TreasuryVault:sendUserTreasury", OnRequestCallback);
        RequestManager.inst.AddObserver("TreasuryVault:claimTreasury", OnRequestCallback);
        RequestManager.inst.AddObserver("TreasuryVault:getTreasuryVaultList", OnRequestCallback);
        // sendUserTreasury has two observers: OnRequestCallback refreshes the red dots and this
        // one refreshes the personal page.
        RequestManager.inst.AddObserver("TreasuryVault:sendUserTreasury", OnSendUserTreasuryCallback);
        AllianceTreasuryCountManager.Instance.OnTreasuryCountChanged += OnTreasuryVaultCountChanged;

        MessageHub.inst.GetPortByAction("alliance_treasury_vault_count").AddEvent(OnReceivedCountPush);

        DB.DBManager.inst.DB_UserTreasureChest.onDataChanged += OnUserTreasureChestDataChanged;

        Parameter param = orgParam as Parameter;
        // All toggles are cleared first so at most one is set below; without a Parameter the
        // alliance chest tab is used.
        _ToggleChestLibrary.value = _TogglePersonalChest.value = _ToggleAllianceChest.value = false;
        if (param != null)
        {
            switch (param.page)
            {
                case Page.AllianceChest:
                    _ToggleAllianceChest.value = true;
                    break;
                case Page.PersonalChest:
                    _TogglePersonalChest.value = true;
                    break;
                case Page.ChestLibrary:
                    _ToggleChestLibrary.value = true;
                    break;
            }
        }
        else
        {
            _ToggleAllianceChest.value = true;
        }

        UpdateUI();
    }

    protected void OnUserTreasureChestDataChanged(DB.UserTreasureChestData data)
    {
        _PersonalChestPage.NotifyUpdate();
    }

    protected void OnTreasuryVaultCountChanged(int chestLibraryCount)
    {
        UpdateRedDotTip();
    }

    protected void OnReceivedCountPush(object data)
    {
        _ChestLibraryPage.NotifyUpdate();
    }

    public void OnRequestCallback(string action, bool result)
    {
        UpdateRedDotTip();
    }

    public void OnSendUserTreasuryCallback(string action, bool result)
    {
        _PersonalChestPage.NotifyUpdate();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= this.OnSecondTick;
        }

        RequestManager.inst.RemoveObserver("TreasuryVault:sendAllianceTreasury", OnRequestCallback);
        RequestManager.inst.RemoveObserver("TreasuryVault:sendUserTreasury", OnRequestCallback);
        RequestManager.inst.RemoveObserver("TreasuryVault:claimTreasury", OnRequestCallback);
        RequestManager.inst.RemoveObserver("TreasuryVault:getTreasuryVaultList", OnRequestCallback);
        MessageHub.inst.GetPortByAction("alliance_treasury_vault_count").RemoveEvent(OnReceivedCountPush);
        RequestManager.inst.RemoveObserver("TreasuryVault:sendUserTreasury", OnSendUserTreasuryCallback);

        AllianceTreasuryCountManager.Instance.OnTreasuryCountChanged -= OnTreasuryVaultCountChanged;
        DB.DBManager.inst.DB_UserTreasureChest.onDataChanged -= OnUserTreasureChestDataChanged;
    }

    protected void OnSecondTick(int delta)
    {
        // Ticks are forwarded to the library page only while it is active in the hierarchy.
        if (_ChestLibraryPage.gameObject.activeInHierarchy)
        {
            _ChestLibraryPage.OnSecondTick(delta);
        }
    }

    private void UpdateRedDotTip()
    {
        _UnsendPsersonalChestTipITem.SetTipCount(UnsendPersonalChestCount);
        _UnopenedChestTipITem.SetTipCount(UnopenedChestCount);
    }

    private void UpdateUI()
    {
        UpdateRedDotTip();

        // Every page is hidden first, then each toggled page is shown and refreshed. If more than
        // one toggle were on, the help ID from the last one checked would remain.
        _AllianceChestPage.gameObject.SetActive(false);
        _PersonalChestPage.gameObject.SetActive(false);
        _ChestLibraryPage.gameObject.SetActive(false);

        if (_ToggleAllianceChest.value)
        {
            _helpBtnComponent.ID = "help_alliance_giftbox";
            _AllianceChestPage.gameObject.SetActive(true);
            _AllianceChestPage.NotifyUpdate();
        }
        if (_TogglePersonalChest.value)
        {
            _helpBtnComponent.ID = "help_alliance_giftbox_personal";
            _PersonalChestPage.gameObject.SetActive(true);
            _PersonalChestPage.NotifyUpdate();
        }
        if (_ToggleChestLibrary.value)
        {
            _helpBtnComponent.ID = "help_alliance_giftbox_storage";
            _ChestLibraryPage.gameObject.SetActive(true);
            _ChestLibraryPage.NotifyUpdate();
        }
    }

    public void OnToggleValueChanged()
    {
        UpdateUI();
    }
}
