/*
 * Lists one AccountBindItem row for each login service that can be shown, so the player can manage
 * each binding. Rows are built once in OnOpen, and OnClose calls Clear on every row before
 * dropping them from the list.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class AccountManagementPopup : UI.Popup
{
    #region Variables
    public AccountBindItem itemPrefab;
    public UIGrid grid;
    public UIScrollView scroll;
    #endregion
    /// <summary>
    /// Holds every row created by AddItem; OnClose uses it to reach each row.
    /// </summary>
    List<AccountBindItem> _totals = new List<AccountBindItem>();
    #region Functions
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        for (int i = 0; i < _totals.Count; i++)
        {
            _totals[i].Clear();
        }
        _totals.Clear();
    }

    private void AddItem(Funplus.FunplusAccountType type)
    {
        // NGUITools.AddChild instantiates the prefab under the grid, and the copy is activated
        // before its data is set.
        GameObject child = NGUITools.AddChild(grid.gameObject, itemPrefab.gameObject);
        NGUITools.SetActive(child, true);
        AccountBindItem indexContent = child.GetComponent<AccountBindItem>();
        indexContent.SetData(type);
        _totals.Add(indexContent);
    }

    /// <summary>
    /// The order here is WeChat, Facebook, the platform service, then VK, which differs from
    /// AccountDialog. On iPhone, Game Center is added with no visibility check. Platforms other
    /// than Android and iPhone get no platform row.
    /// </summary>
    private void UpdateUI()
    {
        if (AccountManager.Instance.CanShowWechat())
        {
            AddItem(Funplus.FunplusAccountType.FPAccountTypeWechat);
        }

        if (AccountManager.Instance.CanShowFacebook())
        {
            AddItem(Funplus.FunplusAccountType.FPAccountTypeFacebook);
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            if (AccountManager.Instance.CanShowGoolgePlay())
            {
                AddItem(Funplus.FunplusAccountType.FPAccountTypeGooglePlus);
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {

            AddItem(Funplus.FunplusAccountType.FPAccountTypeGameCenter);
        }

        if (AccountManager.Instance.CanShowVK())
        {
            AddItem(Funplus.FunplusAccountType.FPAccountTypeVK);
        }
    }
    #endregion
    #region Events

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnHelp()
    {
        AccountManager.Instance.ShowFASQs();
    }
    #endregion
}
