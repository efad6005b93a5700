/*
 * Lets the player feed hero experience items to one legend card and previews the resulting level.
 * OnOpen stores the card and subscribes to card and item DB changes, OnShow builds the grid of
 * owned experience items, and OnClose unsubscribes. Each item row reports count changes, which are
 * summed into a preview that sets isReachMax and overflowExp. DB changes only set isDirty, and
 * Update rebuilds the grid on a later frame. Confirm sends the selected counts to the server,
 * asking first when experience would be wasted at max level.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class HeroCardLevelUpPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public LegendCardData legendCardData;
    }

    // UI components
    [SerializeField]
    private HeroLevelUpInfoComponent _HeroLevelUpInfo;
    [SerializeField]
    private HeroUseExpItemComponent _Template;
    [SerializeField]
    private UIGrid _Grid;
    [SerializeField]
    private GameObject _NoItemsHintGo;
    [SerializeField]
    private UIButton _ConfirmButton;
    [SerializeField]
    private ParticleSystem _Particle;

    // ui components
    protected List<HeroUseExpItemComponent> expItemComponents = new List<HeroUseExpItemComponent>();

    // data
    protected LegendCardData legendCardData;
    /// <summary>
    /// Set by the DB change handlers and cleared in Update, so several changes within one frame
    /// cause a single rebuild.
    /// </summary>
    protected bool isDirty;
    protected long overflowExp;
    protected bool isReachMax;

    #region private functions
    private void InitParams(Parameter param)
    {
        if (param == null)
        {
            D.error("HeroCardLevelUpPopup InitParams error, param is null");
            return;
        }
        legendCardData = param.legendCardData;
    }

    private void UpdateUI()
    {
        _HeroLevelUpInfo.FeedData(new HeroLevelUpInfoComponentData(legendCardData));
        // Rows are ordered by ascending Priority, and only items the player holds at least one of
        // get a row, so the hint shows when none are held.
        List<ItemStaticInfo> itemList = ConfigManager.inst.DB_Items.GetItemListByType(ItemBag.ItemType.parliament_hero_exp);
        itemList.Sort((ItemStaticInfo x, ItemStaticInfo y) =>
        {
            return x.Priority.CompareTo(y.Priority);
        });

        // Rows are recreated from the template each time, which drops any counts selected before
        // the rebuild.
        UIUtils.CleanGrid(_Grid);
        expItemComponents.Clear();
        bool noItems = true;
        for (int i = 0, imax = itemList.Count; i < imax; i++)
        {
            var info = itemList[i];
            if (DBManager.inst.DB_Item.GetQuantity(info.internalId) > 0)
            {
                var go = NGUITools.AddChild(_Grid.gameObject, _Template.gameObject);
                NGUITools.SetActive(go, true);
                var expItem = go.GetComponent<HeroUseExpItemComponent>();
                expItemComponents.Add(expItem);
                expItem.FeedData(new HeroUseExpItemComponentData(info));
                expItem.NotifyValueChanged += OnSelectedItemCountChanged;
                // Each row can call back to learn how many of its item would fill the card to max
                // level, given the other rows' selections.
                expItem.reachMaxCounter = GetReachMaxItemCount;
                noItems = false;
            }
        }
        NGUITools.SetActive(_NoItemsHintGo, noItems);

        // With no argument the button is disabled until a count change reports exp above zero.
        UpdateConfirmButtonState();
        UpdateProgressBarState();
        _Grid.Reposition();
    }

    private void UpdateProgressBarState()
    {
        // Progress bars are hidden while the last preview reached max level; isReachMax is not
        // reset here, so a rebuild keeps the previous preview's state.
        for (int i = 0; i < expItemComponents.Count; i++)
        {
            if(isReachMax)
            {
                expItemComponents[i].EnableProgressBar(false);
            }
            else
            {
                expItemComponents[i].EnableProgressBar(true);
            }
        }
    }

    private void UpdateConfirmButtonState(long OfferedExp = 0)
    {
        _ConfirmButton.isEnabled = OfferedExp > 0;
    }

    /// <summary>
    /// Returns how many of the selected item are still needed to reach max level. Needed exp is the
    /// sum of the per-level costs from level 1 up to maxLevel - 1, minus the card's XP and the exp
    /// from every other row. Example: levels cost 1000 in all, other rows give 200 and XP is 300,
    /// leaving 500; with an item Value of 100 the result is 5. A negative remainder gives 0.
    /// </summary>
    private int GetReachMaxItemCount(ItemStaticInfo selectedItemInfo)
    {
        if (selectedItemInfo == null)
        {
            return 0;
        }
        long totalExp = 0;
        foreach (var item in expItemComponents)
        {
            var info = item.ItemInfo;
            if (info.internalId == selectedItemInfo.internalId)
            {
                continue;
            }
            long count = item.SelectedCount;
            long singleOfferedExp = (long)(info.Value * count);
            totalExp += singleOfferedExp;
        }
        // left lack of exp
        int maxLevel = HeroCardUtils.GetHeroMaxLevel(legendCardData.LegendId);
        long requiredExp = 0;
        for (int i = 1; i < maxLevel; i++)
        {
            requiredExp += HeroCardUtils.GetRequiredExpToNextLevel(legendCardData.LegendId, i);
        }

        long leftExp = requiredExp - totalExp - legendCardData.XP;

        return Mathf.Max(0, Mathf.CeilToInt(leftExp / selectedItemInfo.Value));
    }
    #endregion

    #region event receiver
    /// <summary>
    /// Ignores its argument and recomputes total exp from every row, so the preview reflects all
    /// current selections. The info component fills isReachMax and overflowExp by ref, hence the
    /// reset just before the call.
    /// </summary>
    private void OnSelectedItemCountChanged(long count)
    {
        long totalExp = 0;
        foreach (var item in expItemComponents)
        {
            var info = item.ItemInfo;
            long count2 = item.SelectedCount;
            long singleOfferedExp = (long)(info.Value * count2);
            totalExp += singleOfferedExp;
        }

        isReachMax = false;
        overflowExp = 0;
        _HeroLevelUpInfo.AddExp(totalExp, ref isReachMax, ref overflowExp);
        UpdateConfirmButtonState(totalExp);
    }

    private void Update()
    {
        if (isDirty)
        {
            isDirty = false;
            UpdateUI();
        }
    }
    #endregion

    #region UI event
    public void OnHeroCardDataChanged(LegendCardData data)
    {
        isDirty = true;
    }

    public void OnExpItemUpdate(long itemId)
    {
        isDirty = true;
    }

    public void OnCloseClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnConfirmButtonClicked()
    {
        // When the preview hits max level with exp to spare, a two-button box shows the wasted
        // amount, and only its left (confirm) button uses the items.
        if (isReachMax && overflowExp > 0)
        {
            MessageBoxWith2ButtonsPopup.Parameter param = new MessageBoxWith2ButtonsPopup.Parameter();
            param.titleString = Utils.XLAT("account_warning_title");
            Dictionary<string, string> terms = new Dictionary<string, string>();
            terms.Add("0", overflowExp.ToString());
            param.contentString = ScriptLocalization.GetWithPara("hero_xp_level_upgrade_max_description", terms);
            param.leftLabelString = Utils.XLAT("id_uppercase_confirm");
            param.rightLabelString = Utils.XLAT("id_uppercase_cancel");
            param.onLeftBtnClick = () =>
            {
                UseItems();
            };
            UIManager.inst.OpenPopup("MessageBoxWith2ButtonsPopup", param);
        }
        else
        {
            UseItems();
        }
    }
    #endregion

    /// <summary>
    /// Builds a request keyed by item id with each row's selected count, zero counts included.
    /// hasSelect only checks that some row has item info, so the request is skipped just when the
    /// grid has no such rows.
    /// </summary>
    private void UseItems()
    {
        var param = new Hashtable();
        param["uid"] = PlayerData.inst.uid;
        param["legend_id"] = legendCardData.LegendId;
        Hashtable items = new Hashtable();
        param["items"] = items;
        bool hasSelect = false;
        foreach (var item in expItemComponents)
        {
            var info = item.ItemInfo;
            long count = item.SelectedCount;

            if (info != null)
            {
                items[info.internalId.ToString()] = count;
                hasSelect = true;
            }
        }
        if (!hasSelect)
        {
            return;
        }

        PlayExpEffect();

        // The response handler is empty; the grid refreshes only when the item or card DB raises
        // onDataChanged.
        MessageHub.inst.GetPortByAction("Item:useMultiConsumableItem").SendRequest(param, (bool ret, object data) =>
        {
        });
    }

    private void PlayExpEffect()
    {
        if (_Particle == null)
        {
            return;
        }
        NGUITools.SetActive(_Particle.gameObject, true);
        _Particle.Clear();
        _Particle.Play(true);
        AudioManager.Instance.StopAndPlaySound("sfx_city_casino_turn");
    }

    #region implement abstract functions

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        InitParams(orgParam as Parameter);
        DBManager.inst.DB_LegendCard.onDataChanged += OnHeroCardDataChanged;
        DBManager.inst.DB_Item.onDataChanged += OnExpItemUpdate;
    }

    /// <summary>
    /// Must mirror the subscriptions made in OnOpen; OnClose calls it before the base close.
    /// </summary>
    private void Dispose()
    {
        DBManager.inst.DB_LegendCard.onDataChanged -= OnHeroCardDataChanged;
        DBManager.inst.DB_Item.onDataChanged -= OnExpItemUpdate;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        Dispose();
        base.OnClose(orgParam);
    }
    #endregion

}
