/*
 * Runs the quantity dialog for an alliance hero hall store item in one of two modes: picking the
 * item into the store with alliance sacrifice crystals, or buying it with the player's valor
 * coins. OnShow reads the parameter, works out the top of the count range into _proxy.MaxSize, and
 * seeds the slider and input. After that, the slider, the hold-to-repeat buttons and the text
 * field each write _buyCount and the cost label. _autoFix is cleared while a button tween drives
 * the slider, so the input handler stops moving the bar. OnItemBuyPressed sends _buyCount to the
 * server and closes the popup when the request succeeds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using Logger = DP.Logger;
using DG.Tweening;
using Zaldania;
using UI;
public class ValhallaStorePurchasePopup : Popup
{   
    [SerializeField]
    private UILabel _labelTitle;
    [SerializeField]
    private UILabel _labelItemDescription;
    [SerializeField]
    private ItemIconRenderer _itemIcon;
    [SerializeField]
    private UITexture _textureCoin;
    [SerializeField]
    private UILabel _labelCoinCount;
    [SerializeField]
    private UIButton _buttonBuy;
    [SerializeField]
    private UIProgressBar _progressBar;
    [SerializeField]
    private UILabel _labelInputCount;
    [SerializeField]
    private UIInput _inputBuyCount;

    private AllianceHeroHallShopInfo _shopInfo;
    /// <summary>
    /// Quantity to send; the input handler keeps it in 1..MaxSize+1, and the slider sets it to 0
    /// when nothing is affordable.
    /// </summary>
    private int _buyCount;
    /// <summary>
    /// Stock limit from the parameter; only the valor coin path uses it.
    /// </summary>
    private long _maxCount;
    private bool _isPick2Store;
    private bool _autoFix = true;
    /// <summary>
    /// MaxSize holds the largest count minus one, so slider position 0 maps to one item.
    /// </summary>
    private ProgressBarTweenProxy _proxy = new ProgressBarTweenProxy();
    /// <summary>
    /// Lowest count the slider and the subtract button allow; it becomes 0 when not even one item
    /// is affordable.
    /// </summary>
    private int _proxyMinSize = 1;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        var parameter = orgParam as Parameter;
        if (parameter != null)
        {
            _isPick2Store = parameter.isPick2Store;
            _shopInfo = parameter.shopInfo;
            _maxCount = parameter.maxCount;
        }
        if (_shopInfo != null)
        {
            if (_isPick2Store && PlayerData.inst.allianceData != null)
            {
                // Example: 500 crystals at price 120 gives 4 affordable items, so MaxSize is 3 and
                // counts run from 1 to 4.
                _proxy.MaxSize = (PlayerData.inst.allianceData.SacrificeCrystal / _shopInfo.sacrificeCrystalPrice) - 1;
            }
            else
            {
                // The count is capped by both the coin balance and the parameter's maxCount; with
                // maxCount 0, MaxSize becomes -1.
                _proxy.MaxSize = Math.Min(PlayerData.inst.userData.ValorCoin / _shopInfo.valorCoinPrice, _maxCount) - 1;
            }

            // A negative MaxSize means not even one item is affordable; in that case the slider
            // and input keep their current values.
            if (_proxy.MaxSize < 0)
            {
                _proxyMinSize = 0;
            }
            else
            {
                _progressBar.value = 0f;
                _inputBuyCount.value = "1";
            }
        }

        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    public void OnSliderValueChanged()
    {        
        // Example with MaxSize 3: value 0 gives 1, value 2/3 rounds to 2 and gives 3, and value 1
        // gives 4.
        _buyCount = _proxy.MaxSize >= 0 ? Mathf.RoundToInt(_proxy.MaxSize * _progressBar.value) + _proxyMinSize : 0;
        _labelInputCount.text = _buyCount.ToString();
        if (_isPick2Store)
        {
            _labelCoinCount.text = (_buyCount * _shopInfo.sacrificeCrystalPrice).ToString();
        }
        else
        {
            _labelCoinCount.text = (_buyCount * _shopInfo.valorCoinPrice).ToString();
        }
        _buttonBuy.isEnabled = _buyCount > 0;
    }

    public void OnSliderSubtractBtnDown()
    {
        // Only the press checks the bound; a release at the limit still restores _autoFix and
        // stops the tween.
        if (_buyCount <= _proxyMinSize)
            return;
        // Clearing _autoFix stops OnInputChange from resetting the bar while the tween moves it.
        _autoFix = false;
        _proxy.Slider = _progressBar;
        _proxy.Play(-1, -1);
    }

    public void OnSliderSubtractBtnUp()
    {
        _autoFix = true;
        _proxy.Stop();
    }

    public void OnSliderPlusBtnDown()
    {
        // MaxSize + 1 is the highest count, so the tween does not start when the count is already
        // at the limit.
        if (_buyCount >= _proxy.MaxSize + 1)
            return;
        _autoFix = false;
        _proxy.Slider = _progressBar;
        _proxy.Play(1, -1);
    }

    public void OnSliderPlusBtnUp()
    {        
        _autoFix = true;
        _proxy.Stop();
    }

    public void OnInputChange()
    {
        if (_shopInfo == null)
            return;
        var number = 0;
        // Text that is not a number becomes 0 and a number too large for an int becomes
        // Int32.MaxValue; the clamp in finally then turns these into 1 and the top count.
        try
        {
            number = Convert.ToInt32(_inputBuyCount.value);
        }
        catch(FormatException)
        {
            number = 0;
        }
        catch(OverflowException)
        {
            number = Int32.MaxValue;
        }
        finally
        {
            // The clamp bounds, 1 and MaxSize + 1, match the range the slider covers.
            _buyCount = Mathf.Clamp(number, 1, (int)_proxy.MaxSize + 1);
            // MaxSize 0 leaves only one possible count and is skipped to avoid dividing by zero;
            // e.g. MaxSize 3 with count 3 puts the bar at 2/3.
            if (_autoFix && 0 < _proxy.MaxSize)
            {
                _progressBar.value = (_buyCount - 1) / (float)_proxy.MaxSize;
            }

            // Writing the clamped value back replaces any out-of-range text the player typed.
            _inputBuyCount.value = _buyCount.ToString();
            _labelInputCount.text = _buyCount.ToString();
            if (_isPick2Store)
            {
                _labelCoinCount.text = (_buyCount * _shopInfo.sacrificeCrystalPrice).ToString();
            }
            else
            {
                _labelCoinCount.text = (_buyCount * _shopInfo.valorCoinPrice).ToString();
            }
            _buttonBuy.isEnabled = _buyCount > 0;
        }     
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnItemBuyPressed()
    {
        if (_shopInfo == null)
            return;
        // The button is disabled before sending so a second press cannot send another request
        // while this one is pending.
        _buttonBuy.isEnabled = false;
        Hashtable postData = new Hashtable();        
        postData["internalId"] = _shopInfo != null ? _shopInfo.internalId : 0;
        postData["quantity"] = _buyCount;
        // Both paths send the same store type; the action name chosen below decides between
        // picking and purchasing.
        postData["store_type"] = "hallvalor";
        if (_isPick2Store)
        {
            // Permission is checked again here, not only in the slot that opened the popup.
            if (ValhallaPayload.Instance.HasValhallaStorePickPermission())
            {
                MessageHub.inst.GetPortByAction("AllianceStore:addItemToStore").SendRequest(postData, (bool ret, System.Object data) =>
                {
                    // The this != null test uses Unity's destroyed-object comparison, because the
                    // reply can arrive after the popup is gone.
                    if (ret && this != null)
                    {
                        OnClosePressed();
                    }
                }, true);
            }
            else
            {
                UIManager.inst.toast.Show("Insufficient Purcase Permission!", null, 3f, false);
            }
        }
        else
        {
            MessageHub.inst.GetPortByAction("AllianceStore:buyAllianceStoreItem").SendRequest(postData, (bool ret, System.Object data) =>
            {
                if (ret && this != null)
                {
                    DicePayload.Instance.ShowCollectEffect(_shopInfo.itemId, _buyCount);
                    OnClosePressed();
                }
            }, true);
        }
    }

    /// <summary>
    /// Fills the icon, title, description and the currency icon for the current mode; the count and
    /// cost labels are set by the slider and input handlers.
    /// </summary>
    private void UpdateUI()
    {
        if (_shopInfo == null)
            return;

        _itemIcon.SetData(_shopInfo.itemId, string.Empty, true, 0);
        var itemInfo = ConfigManager.inst.DB_Items.GetItem(_shopInfo.itemId);
        if (itemInfo != null)
        {
            _labelTitle.text = itemInfo.LocName;
            _labelItemDescription.text = itemInfo.LocDescription;
            EquipmentManager.Instance.ConfigQualityLabelWithColor(_labelTitle, itemInfo.Quality); 
        }
        if (_isPick2Store)
        {            
            BuilderFactory.Instance.HandyBuild(_textureCoin, ValhallaPayload.Instance.SacrificeCrystalImagePath, null);
        }
        else
        {
            BuilderFactory.Instance.HandyBuild(_textureCoin, ValhallaPayload.Instance.ValorCoinImagePath, null);
        }  
    }

    public new  class Parameter : Popup.PopupParameter
    {
        public bool isPick2Store;
        public AllianceHeroHallShopInfo shopInfo;
        public long maxCount;
    }
}
