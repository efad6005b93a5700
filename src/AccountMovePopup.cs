/*
 * Shows the configured migration rewards as item slots, together with the account info returned
 * for the current code, and offers buttons to move or cancel. Showing the popup builds the reward
 * slots from config and asks the payload for the account info. Only a non-empty name in the reply
 * enables both buttons. Slots come from a GameObjectPool parented to the grid, and hiding the
 * popup releases them and clears the pool. Closing or cancelling runs CancelAccountMove, while
 * moving hands off to StartAccountMigrate.
 */
using UI;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DB;

public class AccountMovePopup : Popup
{
    #region Variables
    [SerializeField]
    UITexture _portrait;
    [SerializeField]
    UILabel _labelPlayerName;
    [SerializeField]
    UIButton _buttonCancel;
    [SerializeField]
    UIButton _buttonMove;
    [SerializeField]
    UIScrollView _scrollView;
    [SerializeField]
    UIGrid _grid;
    [SerializeField]
    GameObject _itemPrefab;
    Dictionary<long, AccountMoveSlot> _itemDict = new Dictionary<long, AccountMoveSlot>();
    GameObjectPool _itemPool = new GameObjectPool();
    #endregion
    #region Functions

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        UpdateUI();
        UpdateMainUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearData();
    }

    /// <summary>
    /// Releases every slot kept in _itemDict back to the pool, then empties both the dictionary and
    /// the pool. UpdateUI calls it first so that a repeated show starts empty.
    /// </summary>
    void ClearData()
    {
        foreach (var item in _itemDict)
        {
            GameObject go = item.Value.gameObject;

            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();

        _itemPool.Clear();
    }

    void Reposition()
    {
        // Setting repositionNow and calling Reposition lays the grid out in this frame.
        // ResetPosition then moves the scroll view back to its start for the new content.
        _grid.repositionNow = true;
        _grid.Reposition();
        _scrollView.ResetPosition();
    }

    AccountMoveSlot GenerateSlot()
    {
        // The pool is initialized on every call with the same prefab and grid parent. The prefab
        // is hidden so that only the pooled copies show.
        _itemPool.Initialize(_itemPrefab, _grid.gameObject);
        _itemPrefab.SetActive(false);
        GameObject go = _itemPool.AddChild(_grid.gameObject);
        go.SetActive(true);

        AccountMoveSlot slot = go.GetComponent<AccountMoveSlot>();
        return slot;
    }

    void UpdateUI()
    {
        ClearData();

        PackageMigrateRewardsInfo rewardInfo = AccountMovePayload.Instance.GetAccountMigrateRewardInfo();
        if (rewardInfo != null && rewardInfo.Rewards != null)
        {
            foreach (var pair in rewardInfo.Rewards.rewards)
            {
                long itemId = 0;
                // Unparseable keys give item id 0. Each reward pair yields one slot with its
                // amount.
                long.TryParse(pair.Key, out itemId);

                AccountMoveSlot slot = GenerateSlot();
                slot.SetData(itemId, pair.Value);
            }
        }

        Reposition();
    }

    void UpdateMainUI()
    {
        // The name is blanked first so that an old name is not shown while the request is pending.
        _labelPlayerName.text = string.Empty;
        AccountMovePayload.Instance.GetAccountMigrateInfo((bool ret, object data) =>
        {
            if(ret && null != this)
            {
                Hashtable ht = data as Hashtable;
                if (ht != null)
                {
                    string name = string.Empty;
                    string portrait = string.Empty;
                    string icon = string.Empty;
                    string tag = string.Empty;
                    string alliance = string.Empty;
                    long kid = 0;
                    long lordTitle = 0;

                    DatabaseTools.UpdateData(ht, "user_name", ref name);
                    DatabaseTools.UpdateData(ht, "portrait", ref portrait);
                    DatabaseTools.UpdateData(ht, "icon", ref icon);
                    DatabaseTools.UpdateData(ht, "alliance_tag", ref tag);
                    DatabaseTools.UpdateData(ht, "alliance_name", ref alliance);
                    DatabaseTools.UpdateData(ht, "world_id", ref kid);
                    DatabaseTools.UpdateData(ht, "lord_title", ref lordTitle);

                    if (!string.IsNullOrEmpty(name))
                    {
                        // The portrait path is built from a fixed prefix plus the portrait value
                        // from the reply.
                        CustomIconLoader.Instance.requestCustomIcon(_portrait, "Texture/Hero/Portrait_Icon/player_portrait_icon_" + portrait, icon, false);
                        LordTitlePayload.Instance.ApplyUserAvator(_portrait, lordTitle, 1);

                        // With tag AB, name Lord and world 12 the label reads (AB)Lord.K12;
                        // without a tag it reads Lord.K12.
                        if (!string.IsNullOrEmpty(tag))
                        {
                            _labelPlayerName.text = string.Format("({0}){1}.K{2}", tag, name, kid);
                        }
                        else
                        {
                            _labelPlayerName.text = string.Format("{0}.K{1}", name, kid);
                        }
                        _buttonCancel.isEnabled = true;
                        _buttonMove.isEnabled = true;
                    }
                    else
                    {
                        // An empty name in the reply disables both buttons; a failed request
                        // leaves the buttons as they were.
                        _buttonCancel.isEnabled = false;
                        _buttonMove.isEnabled = false;
                    }
                }
            }
        });
    }

    #endregion
    #region Events

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID, null);
        // The popup closes before CancelAccountMove clears the clipboard and opens the sign-in
        // popup.
        AccountMovePayload.Instance.CancelAccountMove();
    }

    public void OnAccountMove()
    {
        AccountMovePayload.Instance.StartAccountMigrate();
    }

    public void OnCancelAccountMove()
    {
        OnCloseClick();
    }

    #endregion
}
