/*
 * Shows the sale popup for one tradable stack. OnShow reads the parameter and derives a unit price
 * range and step count from the exchange config's price scale list. It then sets both sliders, and
 * UpdateUI and UpdateSlider fill the item labels and the price, amount and total labels. Dragging
 * a slider or holding its plus/minus button changes _curUnitPrice or _curAmount, and price moves
 * are snapped to the configured scale points by CheckPriceSection. The sell button sends the
 * chosen price and amount through TradingHallPayload; on success it runs the caller's callback,
 * closes and shows a toast.
 */
using I2.Loc;
using UnityEngine;
using System.Collections;
using UI;

/// <summary>
///Trading hall sale progress popup
/// </summary>
public class TradingHallSellPopup : Popup
{
    /// <summary>
    /// Passed to OnShow; if OnShow receives any other parameter type, the popup keeps the data,
    /// callback and resell flag from its previous showing.
    /// </summary>
    public class Parameter : Popup.PopupParameter
    {
        public TradingHallData.SellGoodData sellGoodData;
        public System.Action onSellSuccess;
        /// <summary>
        /// When true, the amount slider and its buttons are locked and the whole stack is sold; the
        /// flag and the stack's current Price are sent with the sale request.
        /// </summary>
        public bool isResell;
    }
    //Properties
    [SerializeField]
    private ItemIconRenderer _itemIconRenderer;
    [SerializeField]
    private UILabel _labelItemName;
    [SerializeField]
    private UILabel _labelEquipmentEnhanced;
    [SerializeField]
    private UILabel _labelItemAveragePrice;
    [SerializeField]
    private UILabel _labelTotalPrice;
    [SerializeField]
    private GameObject _noSellRecordNode;
    [SerializeField]
    private UIButton _buttonSell;
    //Slider
    [SerializeField]
    private UIProgressBar _pickPriceProgress;
    [SerializeField]
    private UIProgressBar _pickAmountProgress;
    [SerializeField]
    private UIInput _pickPriceInput;
    [SerializeField]
    private UIInput _pickAmountInput;
    /// <summary>
    /// Move a slider while its plus or minus button is held; OnShow sets their MaxSize to the price
    /// range width and the stack amount.
    /// </summary>
    private ProgressBarTweenProxy _priceProxy = new ProgressBarTweenProxy();
    private ProgressBarTweenProxy _amountProxy = new ProgressBarTweenProxy();

    private TradingHallData.SellGoodData _sellGoodData = null;
    private System.Action _onSellSuccess = null;
    private bool _isResell = false;
    //May be reset
    private int _minUnitPrice = 0;
    private int _maxUnitPrice = 0;
    private int _curUnitPrice = 0;
    private long _maxAmount = 0;
    private long _curAmount = 0;
    /// <summary>
    /// Step count for the price bar, kept so CheckPriceSection can restore it after a held button
    /// has set the bar to zero steps.
    /// </summary>
    private int _priceProgressSteps = 0;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter param = orgParam as Parameter;
        if (param != null)
        {
            _sellGoodData = param.sellGoodData;
            _onSellSuccess = param.onSellSuccess;
            _isResell = param.isResell;
        }
        
        if(_sellGoodData != null)
        {
            ExchangeHallInfo info = ConfigManager.inst.DB_ExchangeHall.Get(_sellGoodData.ExchangeId);
            if (info != null)
            {
                // A non-positive entry after the first ends the list. For example, scales [0.8,
                // 1.0, 1.2, 0] with itemPrice 100 give min 80, max 120, current 100 and 3 steps.
                int arrayCount = info.PriceScaleArray.Length;
                bool find = false;
                for (int i = 0; i < arrayCount; ++i)
                {
                    if(info.PriceScaleArray[i] <= 0 && i > 0)
                    {
                        _minUnitPrice = Mathf.FloorToInt(info.PriceScaleArray[0] * info.itemPrice);
                        _maxUnitPrice = Mathf.FloorToInt(info.PriceScaleArray[i-1] * info.itemPrice);
                        _curUnitPrice = Mathf.FloorToInt(info.itemPrice);
                        _pickPriceProgress.numberOfSteps = _priceProgressSteps = i;
                        find = true;
                        break;
                    }
                }
                // Fallback when no terminating entry was found: the whole array is used, with
                // arrayCount - 1 steps.
                if (!find && arrayCount > 0 && info.PriceScaleArray[arrayCount - 1] > 0)
                {
                    _minUnitPrice = Mathf.FloorToInt(info.PriceScaleArray[0] * info.itemPrice);
                    _maxUnitPrice = Mathf.FloorToInt(info.PriceScaleArray[arrayCount - 1] * info.itemPrice);
                    _curUnitPrice = Mathf.FloorToInt(info.itemPrice);
                    _pickPriceProgress.numberOfSteps = _priceProgressSteps = arrayCount -1;
                }
            }
            // The amount starts at the full stack, so the amount slider opens at its right end.
            _curAmount = _maxAmount = _sellGoodData.Amount;

            _priceProxy.MaxSize = _maxUnitPrice - _minUnitPrice;
            _amountProxy.MaxSize = _sellGoodData.Amount;
        }

        // Position of the current price within the range, e.g. (100 - 80) / (120 - 80) = 0.5; an
        // empty range puts the bar at 0.
        _pickPriceProgress.value = _maxUnitPrice != _minUnitPrice ? Mathf.Clamp01((_curUnitPrice - _minUnitPrice) / (float)(_maxUnitPrice - _minUnitPrice)) : 0;
        _pickAmountProgress.value = _maxAmount != 0 ? Mathf.Clamp01(_curAmount / (float)_maxAmount) : 0;
        // One step per whole unit, including zero: a stack of 5 gives 6 steps, 0 to 5.
        _pickAmountProgress.numberOfSteps = (int)_maxAmount + 1;

        if (_isResell)
        {
            DisableAmountProgress();
        }

        UpdateUI();
        UpdateSlider();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnItemInfoClick()
    {
        if(_sellGoodData == null)
        {
            return;
        }
        int equipmentEnhanced = _sellGoodData.EquipmentEnhanced;
        Utils.ShowItemTip(_sellGoodData.ItemId, _itemIconRenderer.transform, _sellGoodData.EquipmentId,0,equipmentEnhanced);
    }

    public void OnSellBtnPressed()
    {
        if (_sellGoodData == null)
        {
            return;
        }
        TradingHallPayload.Instance.SellGood(_sellGoodData.ExchangeId, _curUnitPrice, _curAmount, _sellGoodData.EquipmentId, _isResell, _sellGoodData.Price, (ret, data) => {
            if(ret)
            {
                if (_onSellSuccess != null)
                {
                    _onSellSuccess();
                }
                OnCloseBtnPressed();
                //Prompt after success
                TradingHallPayload.Instance.ShowBasicToast("toast_exchange_hall_list_success", _sellGoodData.ExchangeId, _curAmount);
            }
            else
            {
                TradingHallPayload.Instance.CheckErrorMessage(data as Hashtable);
            }
        });
    }

    //Amount Progress
    public void OnAmountSliderValueChanged()
    {
        // Maps the bar back to a whole count, e.g. value 0.6 on a stack of 5 rounds to 3; labels
        // refresh only when the count changes.
        int count = Mathf.RoundToInt(_maxAmount * _pickAmountProgress.value);
        if (_curAmount != count)
        {
            _curAmount = count;
            UpdateSlider();
        }
    }

    public void OnAmountSliderSubtractBtnDown()
    {
        _amountProxy.Slider = _pickAmountProgress;
        _amountProxy.Play(-1, -1f);
    }

    public void OnAmountSliderSubtractBtnUp()
    {
        _amountProxy.Stop();
        UpdateSlider();
    }

    public void OnAmountSliderPlusBtnDown()
    {
        _amountProxy.Slider = _pickAmountProgress;
        _amountProxy.Play(1, -1f);
    }

    public void OnAmountSliderPlusBtnUp()
    {
        _amountProxy.Stop();
        UpdateSlider();
    }

    //Price progress
    public void OnPriceSliderValueChanged()
    {
        // Reverse of the mapping in OnShow, floored; the raw price is then snapped to a scale
        // point in the direction of travel.
        int UnitPrice = Mathf.FloorToInt((_maxUnitPrice - _minUnitPrice) * _pickPriceProgress.value + _minUnitPrice);
        if(UnitPrice != _curUnitPrice)
        {
            CheckPriceSection(UnitPrice > _curUnitPrice ? 1 : -1, UnitPrice);
        }
    }

    public void OnPriceSliderSubtractBtnDown()
    {
        // Zero steps lets the proxy move the bar smoothly; CheckPriceSection sets the stored step
        // count again once a new price is chosen.
        _pickPriceProgress.numberOfSteps = 0;
        _priceProxy.Slider = _pickPriceProgress;
        _priceProxy.Play(-1, -1f);
    }

    public void OnPriceSliderSubtractBtnUp()
    {
        _priceProxy.Stop();
        UpdateSlider();
    }

    public void OnPriceSliderPlusBtnDown()
    {
        _pickPriceProgress.numberOfSteps = 0;
        _priceProxy.Slider = _pickPriceProgress;
        _priceProxy.Play(1, -1f);
    }

    public void OnPriceSliderPlusBtnUp()
    {
        _priceProxy.Stop();
        UpdateSlider();
    }

    //Handling pricing ranges
    private void CheckPriceSection(int direction, int nextUnitPrice)
    {
        if (_sellGoodData != null)
        {
            ExchangeHallInfo info = ConfigManager.inst.DB_ExchangeHall.Get(_sellGoodData.ExchangeId);
            if (info != null)
            {           
                // Moving up takes the first scale point at or above the raw price; moving down
                // takes the point before the first one above it. With points 80, 100, 120 and a
                // current price of 100, a raw 105 becomes 120 and a raw 95 becomes 80.
                for (int i = 0; i < info.PriceScaleArray.Length; ++i)
                {
                    int priceSection = Mathf.FloorToInt(info.PriceScaleArray[i] * info.itemPrice);
                    if (direction > 0)
                    {
                        if (nextUnitPrice <= priceSection)
                        {
                            nextUnitPrice = priceSection;
                            break;
                        }
                    }
                    else
                    {
                        if (nextUnitPrice < priceSection && i > 0)
                        {
                            nextUnitPrice = Mathf.FloorToInt(info.PriceScaleArray[i-1] * info.itemPrice);
                            break;
                        }
                    }
                }
            }
        }

        if(nextUnitPrice != _curUnitPrice)
        {
            // The snapped price is clamped into range, the bar is moved to match it, and the
            // held-button movement is paused at that point.
            _curUnitPrice = Mathf.Clamp(nextUnitPrice, _minUnitPrice, _maxUnitPrice);
            _pickPriceProgress.value = Mathf.Clamp01((_curUnitPrice - _minUnitPrice) / (float)(_maxUnitPrice - _minUnitPrice));
            _pickPriceProgress.numberOfSteps = _priceProgressSteps;
            _priceProxy.Slider = _pickPriceProgress;
            _priceProxy.Pause();
        }
        UpdateSlider();
    }

    private void UpdateSlider()
    {
        _pickPriceInput.label.text = _curUnitPrice.ToString();
        _pickAmountInput.label.text = _curAmount.ToString();    
        // The total is computed as a long because _curAmount is a long, e.g. 3 × 100 shows 300.
        _labelTotalPrice.text = (_curAmount * _curUnitPrice).ToString();
        // A sale of zero units cannot be sent.
        _buttonSell.isEnabled = _curAmount > 0;
    }

    private void UpdateUI()
    {
        if(_sellGoodData == null)
        {
            return;
        }
        _itemIconRenderer.SetData(_sellGoodData.ItemId, string.Empty, true);
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(_sellGoodData.ItemId);
        if(itemInfo != null)
        {
            _labelItemName.text = itemInfo.LocName;

            if(_sellGoodData.EquipmentEnhanced > 0)
            {
                _labelEquipmentEnhanced.text = "+" + _sellGoodData.EquipmentEnhanced.ToString();
            }
            else
            {
                _labelEquipmentEnhanced.text = string.Empty;
            }

            // The "+N" enhancement suffix is appended to the localized name before the quality
            // colour is applied.
            _labelItemName.text += _labelEquipmentEnhanced.text;
            EquipmentManager.Instance.ConfigQualityLabelWithColor(_labelItemName, itemInfo.Quality);
        }

        // The average price comes from the buy list entry for the same exchange id, if any.
        TradingHallData.BuyGoodData buyData = TradingHallPayload.Instance.TradingData.BuyGoodDataList.Find(x => { return (x.ExchangeId == _sellGoodData.ExchangeId); });
        if(buyData != null)
        {
            _labelItemAveragePrice.text = Utils.FormatThousands(buyData.ItemAveragePrice.ToString());
        }

        // Exactly one of the average price row and the no-record node is shown, depending on
        // whether a positive average exists.
        NGUITools.SetActive(_labelItemAveragePrice.transform.parent.gameObject, buyData != null && buyData.ItemAveragePrice > 0);
        NGUITools.SetActive(_noSellRecordNode, buyData == null || !(buyData.ItemAveragePrice > 0));
    }

    private void DisableAmountProgress()
    {
        _pickAmountProgress.enabled = false;
        // The plus and minus buttons are found on a StandardProgressBar in the slider's parents;
        // each is disabled only if present.
        StandardProgressBar progressBar = _pickAmountProgress.GetComponentInParent<StandardProgressBar>();
        if (progressBar != null)
        {
            if (progressBar.plusBtn != null)
            {
                progressBar.plusBtn.isEnabled = false;
            }
            if (progressBar.minusBtn != null)
            {
                progressBar.minusBtn.isEnabled = false;
            }
        }

        GreyUtility.Custom(_pickAmountProgress.foregroundWidget.gameObject, new Color32(25, 47, 58, 255));
    }
}
