/*
 * Popup for choosing how many of one dungeon bag item to discard, from 1 up to the amount passed
 * in. The count can be set by dragging a progress bar, by holding the add or remove buttons, which
 * hand the bar to a ProgressBarTweenProxy, or by typing. Each path clamps the count, and
 * RefreshProgressBar copies it into the bar, the text field and the total weight label. OnBuyItem
 * sends the discard request with the chosen count and closes the popup when the request succeeds.
 */
using UnityEngine;
using System.Collections;
using UI;
using System;
using Hashtable = Utils.Hashtable;

public class DungeonInventoryDiscardPopup : Popup
{
    public const string POPUP_TYPE = "DragonKnight/DungeonInventoryDiscardPopup";
    public class Parameter : Popup.PopupParameter
    {
        public long item_id;
        public long amount;
        public Action<bool,object> onUseOrBuyCallBack;
    }

    public UILabel title;
    public Icon icon;
    public GameObject userCountContent;
    public UIButton leftButtton;
    public UIButton rightButton;
    public UIProgressBar progressBar;
    public UILabel countLabel;
    public UIInput inputCountLabel;
    public UILabel maxCountLabel;
    public UIButton useBt;
    public GameObject useContent;
    public UILabel weight;

    private int id;
    private int _useCount = 1;
    private bool useOne = false;
    private bool useItem = true;
    private bool buyAndUse = false;
    private ItemStaticInfo ItemInfo;

    private int MaxCount;

    public Action<bool, object> onUseOrBuyCallBack;

    /// <summary>
    /// While this is false, OnProgressBarChange leaves _useCount alone. It is cleared before the
    /// count is written into the bar and set again at the end of RefreshProgressBar.
    /// </summary>
    bool autoFix = true;

    ProgressBarTweenProxy proxy = new ProgressBarTweenProxy();
    /// <summary>
    /// This is cleared while an add or remove button is held. Then OnProgressBarChange does not
    /// snap the bar to the minimum, and text input does not move the bar.
    /// </summary>
    bool autoFixProgressBar = true;

    private int UseCount
    {
        get
        {
            return _useCount;
        }
        set
        {
            if (this._useCount != value)
            {
                // Values outside 1..MaxCount are ignored, so the last valid count is kept.
                if (value > 0 && value <= MaxCount)
                {
                    _useCount = value;
                    RefreshProgressBar();
                }
            }
        }
    }

    private UIProgressBar ProgressBar
    {
        get
        {
            return progressBar;
        }
    }

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        var param = orgParam as Parameter;
        InitParam(param);
        UpdateUI();
    }

    public void OnAddItemDownHandler()
    {
        proxy.Slider = progressBar;
        autoFixProgressBar = false;
        proxy.MaxSize = MaxCount;
        proxy.Play(1, -1);
    }

    public void OnAddItemUpHandler()
    {
        autoFixProgressBar = true;
        proxy.Stop();
    }

    public void OnAddItemClick()
    {
    }

    public void OnRemoveItemClick()
    {
    }

    public void OnRemoveItemDownHandler()
    {
        proxy.Slider = progressBar;
        autoFixProgressBar = false;
        float step = 1f / MaxCount;
        proxy.MaxSize = MaxCount;
        proxy.Play(-1, step);
    }

    public void OnRemoveItemUpHandler()
    {
        autoFixProgressBar = true;
        proxy.Stop();
    }

    void UpdateUI()
    {
        var itemData = ItemInfo;
        NGUITools.SetActive(useContent, true);
        icon.SetData(itemData.ImagePath, new string[] { itemData.LocName });
        maxCountLabel.text = "/" + MaxCount.ToString();
        title.text = I2.Loc.ScriptLocalization.Get("item_uppercase_use_item_title", true);
        // autoFix is cleared so that writing the bar here cannot replace the count;
        // RefreshProgressBar sets it back.
        autoFix = false;
        RefreshProgressBar();
    }

    int ShopItemPrice
    {
        get
        {
            ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(id);
            int unitPrice = ItemBag.Instance.GetShopItemPrice(shopInfo.ID);
            return UseCount * unitPrice;
        }
    }

    void RefreshProgressBar(bool needToChangeBar = true)
    {
        if (useItem)
        {
            if (needToChangeBar)
            {
                // The bar position is the count as a fraction of the maximum, e.g. 3 of 10 gives
                // 0.3.
                progressBar.value = Mathf.Clamp01(_useCount / (float)this.MaxCount);
            }
            inputCountLabel.value = this._useCount.ToString();
            // Total weight is count times unit weight, e.g. 3 × 40 = 120.
            weight.text = Utils.FormatThousands((this._useCount * ItemInfo.DungeonWeight).ToString());
        }
        autoFix = true;
    }

    public void OnProgressBarChange()
    {
        // The bar value is turned back into a count by rounding. With MaxCount 10, a value of 0.34
        // gives 3. A value of 0.02 gives 0, which is raised to 1, and unless a button is held the
        // bar is moved to 0.1.
        var count = Mathf.RoundToInt(this.ProgressBar.value * MaxCount);
        if (count <= 0)
        {
            count = 1;
            if(autoFixProgressBar)
                this.ProgressBar.value = count / (float)MaxCount;
        }
        if (count > MaxCount)
        {
            count = MaxCount;
        }

        if (autoFix)
        {
            this._useCount = count;
        }

        // The bar is not written back here; only the text field and the weight are updated.
        RefreshProgressBar(false);
    }

    public UIInput TextInput
    {
        get
        {
            return inputCountLabel;
        }
    }

    public void OnTextInputCommit()
    {
        // On commit, text that won't parse or isn't positive becomes 1, and anything above the
        // maximum becomes MaxCount, e.g. "25" with a maximum of 10 gives 10.
        var count = 1;
        if (!int.TryParse(this.TextInput.value, out count))
            count = 1;

        if (count <= 0)
            count = 1;
        if (count > MaxCount)
            count = MaxCount;

        _useCount = count;
        autoFix = false;
        RefreshProgressBar(autoFixProgressBar);
    }

    public void OnTextInputHandler()
    {
        var count = 1;
        // While typing, text that won't parse or is zero leaves the count unchanged; values above
        // the maximum are cut to MaxCount.
        if (!int.TryParse(TextInput.value, out count))
            return;
        if (count == 0)
            return;

        if (count > MaxCount)
            count = MaxCount;
        _useCount = count;
        autoFix = false;
        RefreshProgressBar(autoFixProgressBar);
    }

    public void OnUseItem()
    {
        ItemBag.Instance.UseItem(id, UseCount, null, UseCallBack);
    }

    public void OnBuyAndUseItem()
    {
        if (ShopItemPrice > PlayerData.inst.hostPlayer.Currency)
        {
            OperationTrace.TraceClickGetMoreButton(this.name);
            OnCloseHandler();
            Utils.ShowNotEnoughGoldTip();
            return;
        }

        ItemBag.Instance.BuyAndUseShopItem(id, UseCount, null, UseCallBack);
    }

    void UseCallBack(bool success,object result)
    {
        if (onUseOrBuyCallBack != null)
        {
            onUseOrBuyCallBack(success, result);
        }
        OnCloseHandler();
    }

    public void OnBuyItem()
    {
        // Sends the item's internal id and the chosen count; the popup closes only when the
        // request succeeds.
        RequestManager.inst.SendRequest("dragonKnight:discardBagItem",Utils.Hash("item", this.ItemInfo.internalId, "count", this._useCount),(bool result, object data) =>
        {
            if (result)
            {
                UIManager.inst.ClosePopup(ID, null);
            }
        }, true);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        this.onUseOrBuyCallBack = null;
    }

    void InitParam(Parameter param)
    {
        ItemInfo = ConfigManager.inst.DB_Items.GetItem(param.item_id);
        // The amount passed in becomes the upper bound for the count.
        MaxCount = (int)(param.amount);

        onUseOrBuyCallBack = param.onUseOrBuyCallBack;
    }
}
