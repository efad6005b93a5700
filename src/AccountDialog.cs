/*
 * Shows the player's profile summary and a list of linked login accounts, and offers entry points
 * to account management, account switching and starting a new game. Opening the dialog asks
 * AccountManager to sync binding data. Unless the dialog has been destroyed by then, the sync
 * callback fills the profile labels, builds the binding rows and subscribes to account events.
 * Each bind, unbind or Facebook data event rebuilds the rows from scratch through UpdateAccount.
 * Closing the dialog releases the portrait and unsubscribes. Starting a new game passes through
 * one or two confirmation warnings before AccountManager.Signup runs.
 */
using System.Collections.Generic;
using UnityEngine;

using UI;
using I2.Loc;

public class AccountDialog : Dialog
{
    #region Variables
    public UITexture m_PlayerIcon;
    public UILabel m_PlayerName;
    public UILabel m_KingdomName;
    public UILabel m_CityLevel;

    public GameObject m_BindingPrefab;
    public UIGrid m_BindingGrid;

    /// <summary>
    /// Rows currently under the binding grid. UpdateAccount destroys and refills it on every
    /// rebuild, so it only holds rows from the latest pass.
    /// </summary>
    private List<AccountBindInfoRenderer> m_ItemList = new List<AccountBindInfoRenderer>();

    /// <summary>
    /// Set in OnDestroy so that the sync callback started in OnOpen does nothing if it returns
    /// after the dialog is gone.
    /// </summary>
    private bool isDestroy = false;
    #endregion
    #region Functions

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // The UI is filled once the sync answers, whether ret is true or false; the result
        // arguments are not read.
        AccountManager.Instance.SyncAccountBindData((bool ret, object data) =>
        {
            if (this.isDestroy)
            {
                return;
            }
            UpdateUI();
        });


    }

    void OnDestroy()
    {
        this.isDestroy = true;
    }

    private void UpdateUI()
    {
        DB.UserData userData = PlayerData.inst.userData;
        DB.CityData cityData = PlayerData.inst.playerCityData;
        DB.AllianceData data = PlayerData.inst.allianceData;
        // The custom portrait is requested first, and then the lord title is applied to the same
        // texture.
        CustomIconLoader.Instance.requestCustomIcon(m_PlayerIcon, userData.PortraitIconPath, userData.Icon, false);
        LordTitlePayload.Instance.ApplyUserAvator(m_PlayerIcon, userData.LordTitle, 1);
        string playerName = userData.userName;
        // With an alliance, its acronym goes in front of the name: acronym ABC and name Lord give
        // (ABC)Lord. Without an alliance the bare name is shown.
        if (data != null)
        {
            playerName = string.Format("({0}){1}", data.allianceAcronym, playerName);
        }
        m_PlayerName.text = playerName;
        Dictionary<string, string> para = new Dictionary<string, string>();
        // The localized kingdom text takes the world id as its parameter named 0.
        para.Add("0", PlayerData.inst.userData.world_id.ToString());
        m_KingdomName.text = ScriptLocalization.GetWithPara("account_kingdom", para, true);
        m_CityLevel.text = ScriptLocalization.Get("account_stronghold_level", true) + " " + cityData.level;

        UpdateAccount();

        // Handlers are subscribed here, after the first build, so event-driven rebuilds only start
        // once the sync has answered; OnClose removes them.
        AddEventHandler();

    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        BuilderFactory.Instance.Release(m_PlayerIcon);
        RemoveEventHandler();
    }

    private void ClearAccount()
    {
        for (int i = 0; i < m_ItemList.Count; ++i)
        {
            AccountBindInfoRenderer item = m_ItemList[i];
            // Each row is detached from the grid and hidden before Destroy. Destroy only takes
            // effect at the end of the frame, so without this the following Reposition would still
            // lay it out.
            item.transform.parent = null;
            item.gameObject.SetActive(false);
            GameObject.Destroy(item.gameObject);
        }
        m_ItemList.Clear();
    }

    private void AddEventHandler()
    {
        AccountManager.Instance.OnGetFacebookDataSuccess += OnBindAccountSuccessHandler;
        AccountManager.Instance.OnBindAccountSuccess += OnBindAccountSuccessHandler;
        AccountManager.Instance.OnUnBindAccountSuccess += OnBindAccountSuccessHandler;
    }

    /// <summary>
    /// All three account events share this handler. It only rebuilds the binding rows; the profile
    /// labels stay as UpdateUI set them.
    /// </summary>
    void OnBindAccountSuccessHandler()
    {
        UpdateAccount();
    }

    private void RemoveEventHandler()
    {
        AccountManager.Instance.OnGetFacebookDataSuccess -= OnBindAccountSuccessHandler;
        AccountManager.Instance.OnBindAccountSuccess -= OnBindAccountSuccessHandler;
        AccountManager.Instance.OnUnBindAccountSuccess -= OnBindAccountSuccessHandler;
    }

    /// <summary>
    /// Rows are added in a fixed order: Facebook, then Google Play on Android or Game Center on
    /// iPhone, then VK, then WeChat. Each shown service gets one row with its localized name and
    /// either the bound account name or the not-bound text. Game Center has no visibility check, so
    /// on iPhone it always gets a row. Other platforms get neither Google Play nor Game Center.
    /// </summary>
    private void UpdateAccount()
    {
        ClearAccount();
        if (AccountManager.Instance.CanShowFacebook())
        {
            if (AccountManager.Instance.IsBind(Funplus.FunplusAccountType.FPAccountTypeFacebook))
            {
                AddItem(GetTypeName(Funplus.FunplusAccountType.FPAccountTypeFacebook), AccountManager.Instance.GetAccountName(Funplus.FunplusAccountType.FPAccountTypeFacebook));
            }
            else
            {
                AddItem(GetTypeName(Funplus.FunplusAccountType.FPAccountTypeFacebook), ScriptLocalization.Get("account_not_bound_status", true));
            }
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            if (AccountManager.Instance.CanShowGoolgePlay())
            {

                if (AccountManager.Instance.IsBind(Funplus.FunplusAccountType.FPAccountTypeGooglePlus))
                {
                    AddItem(GetTypeName(Funplus.FunplusAccountType.FPAccountTypeGooglePlus), AccountManager.Instance.GetAccountName(Funplus.FunplusAccountType.FPAccountTypeGooglePlus));
                }
                else
                {
                    AddItem(GetTypeName(Funplus.FunplusAccountType.FPAccountTypeGooglePlus), ScriptLocalization.Get("account_not_bound_status", true));
                }
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            if (AccountManager.Instance.IsBind(Funplus.FunplusAccountType.FPAccountTypeGameCenter))
            {
                AddItem(GetTypeName(Funplus.FunplusAccountType.FPAccountTypeGameCenter), AccountManager.Instance.GetAccountName(Funplus.FunplusAccountType.FPAccountTypeGameCenter));
            }
            else
            {
                AddItem(GetTypeName(Funplus.FunplusAccountType.FPAccountTypeGameCenter), ScriptLocalization.Get("account_not_bound_status", true));
            }
        }

        if (AccountManager.Instance.CanShowVK())
        {
            if (AccountManager.Instance.IsBind(Funplus.FunplusAccountType.FPAccountTypeVK))
            {
                AddItem(GetTypeName(Funplus.FunplusAccountType.FPAccountTypeVK), AccountManager.Instance.GetAccountName(Funplus.FunplusAccountType.FPAccountTypeVK));
            }
            else
            {
                AddItem(GetTypeName(Funplus.FunplusAccountType.FPAccountTypeVK), ScriptLocalization.Get("account_not_bound_status", true));
            }
        }

        if (AccountManager.Instance.CanShowWechat())
        {
            if (AccountManager.Instance.IsBind(Funplus.FunplusAccountType.FPAccountTypeWechat))
            {
                AddItem(GetTypeName(Funplus.FunplusAccountType.FPAccountTypeWechat), AccountManager.Instance.GetAccountName(Funplus.FunplusAccountType.FPAccountTypeWechat));
            }
            else
            {
                AddItem(GetTypeName(Funplus.FunplusAccountType.FPAccountTypeWechat), ScriptLocalization.Get("account_not_bound_status", true));
            }
        }


        // Lays out the freshly added rows; the old rows were detached in ClearAccount and are no
        // longer grid children.
        m_BindingGrid.Reposition();

    }

    private string GetTypeName(Funplus.FunplusAccountType type)
    {
        switch(type)
        {
            case Funplus.FunplusAccountType.FPAccountTypeFacebook:
                return ScriptLocalization.Get("account_facebook", true);

            case Funplus.FunplusAccountType.FPAccountTypeGameCenter:
                return ScriptLocalization.Get("account_gamecenter", true);

            case Funplus.FunplusAccountType.FPAccountTypeVK:
                return ScriptLocalization.Get("account_vk", true);

            case Funplus.FunplusAccountType.FPAccountTypeGooglePlus:
                return ScriptLocalization.Get("account_googleplay", true);
            case Funplus.FunplusAccountType.FPAccountTypeWechat:
                return ScriptLocalization.Get("account_wechat", true);
        }
        // Types without a case get an empty name, and AddItem then skips the row.
        return string.Empty;
    }

    private void AddItem(string type, string id)
    {
        // A row needs both texts. For example, a bound account whose name comes back empty
        // produces no row at all.
        if (string.IsNullOrEmpty(type) || string.IsNullOrEmpty(id))
        {
            return;
        }
        GameObject item = GameObject.Instantiate(m_BindingPrefab);

        if (item)
        {
            item.SetActive(true);
            item.transform.parent = m_BindingGrid.transform;
            // Setting the parent keeps the world scale, so the local scale is reset to one
            // afterwards.
            item.transform.localScale = Vector3.one;
            AccountBindInfoRenderer info = item.GetComponent<AccountBindInfoRenderer>();
            info.SetAccount(type, id);
            m_ItemList.Add(info);
        }
    }

    #endregion
    #region Events
    public void OnAccountManagement()
    {
        UIManager.inst.OpenPopup("Account/AccountManagementPopup", null);
    }
    public void OnSwitchAccount()
    {
        UIManager.inst.OpenPopup("Account/AccountSwitchPopup", null);
    }
    /// <summary>
    /// A bound player gets one warning before signup. A player with no binding gets the switch
    /// warning and then, on OK, the reset warning from AgainConfirm, so signup needs two
    /// confirmations.
    /// </summary>
    public void OnStartNewGame()
    {
        string content = string.Empty;
        if (AccountManager.Instance.HadBindInfo())
        {
            content = ScriptLocalization.Get("account_warning_bound_new_game_description", true);
            Utils.ShowWarning(content, ChooseConfirmationBox.ButtonState.OKAndCANCEL, ConfirmSignupGame);
        }
        else
        {
            content = ScriptLocalization.Get("account_warning_not_bound_switch_description", true);
            Utils.ShowWarning(content, ChooseConfirmationBox.ButtonState.OKAndCANCEL, AgainConfirm);
        }


    }

    private void AgainConfirm()
    {
        string content = ScriptLocalization.Get("account_warning_not_bound_reset_description", true);
        Utils.ShowWarning(content, ChooseConfirmationBox.ButtonState.OKAndCANCEL, ConfirmSignupGame);
    }


    private void ConfirmSignupGame()
    {
        AccountManager.Instance.Signup();
    }

    #endregion
}
