/*
 * Lets the player choose how many of one shop item to buy with Merlin coins, then sends the
 * exchange. OnShow sets the affordable range from the player's coins and the unit price. A text
 * input, a slider and hold-to-repeat plus and minus buttons all edit the same count, and each path
 * rewrites the count label and the total cost. Confirming disables the button and sends the
 * exchange with the chosen count; on success it shows a collect effect and closes.
 */
using System;
using I2.Loc;
using Kingdoms.ProgressBarProxy;
using UI;
using UnityEngine;

public class MerlinExchangePopup : Popup
{
    #region Parameter

    public class Parameter : PopupParameter
    {
        public MerlinTrialsShopInfo shopInfo;
    }

    #endregion

    [SerializeField] private UILabel _labelTitle;
    [SerializeField] private UILabel _labelItemDescription;
    [SerializeField] private ItemIconRenderer _itemIcon;
    [SerializeField] private UITexture _textureMerlinCoin;
    [SerializeField] private UILabel _labelMerlinCoinCount;
    [SerializeField] private UIButton _buttonExchange;
    [SerializeField] private UIProgressBar _progressBar;
    [SerializeField] private UILabel _labelInputCount;
    [SerializeField] private UIInput _inputExchangeCount;

    private MerlinTrialsShopInfo _shopInfo;
    private int _exchangeCount = 0;

    /// <summary>
    /// False while a plus or minus button is held, so OnInputChange does not move the progress bar
    /// while the tween proxy is driving it.
    /// </summary>
    private bool _autoFix = true;
    private ProgressBarTweenProxy _proxy = new ProgressBarTweenProxy();
    /// <summary>
    /// Offset added to the slider step so that slider position 0 maps to a count of 1.
    /// </summary>
    private int _proxyMinSize = 1;

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        var param = orgParam as Parameter;
        if (param != null)
        {
            _shopInfo = param.shopInfo;
           
        }

        if (_shopInfo != null && _shopInfo.price > 0)
        {
            // MaxSize is the highest slider step, one less than the affordable count: 250 coins at
            // price 100 gives 2 - 1 = 1, so the count runs from 1 to 2. A player who cannot afford
            // one unit gets -1, and the input is not initialised.
            _proxy.MaxSize = (int)(PlayerData.inst.userData.MerlinCoin / _shopInfo.price) - 1;
            if (_proxy.MaxSize >= 0)
            {
                _inputExchangeCount.value = "1";
                OnInputChange();
            }
        }

        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
    }
    public void OnSliderValueChanged()
    {
        // Maps the bar back to a count: with MaxSize 4 and value 0.5, RoundToInt(2) + 1 = 3.
        _exchangeCount = Mathf.RoundToInt(_proxy.MaxSize * _progressBar.value) + _proxyMinSize;
        _labelInputCount.text = _exchangeCount.ToString();
        _labelMerlinCoinCount.text = (_exchangeCount * _shopInfo.price).ToString();
    }

    public void OnSliderSubtractBtnDown()
    {
        _autoFix = false;

        _proxy.Slider = _progressBar;
        _proxy.Play(-1);
    }

    public void OnSliderSubtractBtnUp()
    {
        _autoFix = true;
        _proxy.Stop();
    }

    public void OnSliderPlusBtnDown()
    {
        if (_exchangeCount >= _proxy.MaxSize + 1)
        {
            return;
        }
        _autoFix = false;

        _proxy.Slider = _progressBar;
        _proxy.Play(1);
    }

    public void OnSliderPlusBtnUp()
    {
        if (_exchangeCount >= _proxy.MaxSize + 1)
        {
            return;
        }
        _autoFix = true;
        _proxy.Stop();
    }

    public void OnInputChange()
    {
        if (_shopInfo == null)
        {
            return;
        }
        int count = 0;
        try
        {
            count = Convert.ToInt32(_inputExchangeCount.value);
        }
        catch (FormatException)
        {
            count = 0;
        }
        catch (OverflowException)
        {
            count = int.MaxValue;
        }
        finally
        {
            // Every input ends clamped to 1..MaxSize+1. Text that is not a number becomes 0 and
            // then 1, and an overflowing value becomes the top of the range.
            _exchangeCount = Mathf.Clamp(count, 1, (int)_proxy.MaxSize + 1);

            if (_autoFix)
            {
                // Inverse of the slider mapping. With MaxSize 0 there is only one count, so the
                // bar is placed at its end.
                _progressBar.value = _proxy.MaxSize > 0 ? (_exchangeCount - 1f) / _proxy.MaxSize : 1;
            }

            // Writing the clamped value back replaces out-of-range or non-numeric text in the
            // field.
            _inputExchangeCount.value = _exchangeCount.ToString();
            _labelInputCount.text = _exchangeCount.ToString();
            _labelMerlinCoinCount.text = (_exchangeCount * _shopInfo.price).ToString();
        }

    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnExchangePressed()
    {
        if (_shopInfo == null)
        {
            return;
        }
        // The button is disabled before the request is sent, so further presses do not start more
        // exchanges while it is pending.
        _buttonExchange.isEnabled = false;
        MerlinTrialsPayload.Instance.ExchangeMerlinReward(_shopInfo, _exchangeCount, (ret, data) =>
        {

            if (ret)
            {
                DicePayload.Instance.ShowCollectEffect(_shopInfo.itemId,_exchangeCount);
                OnClosePressed();
            }
        });

    }

    private void UpdateUI()
    {
        if (_shopInfo == null)
        {
            return;
        }
        _itemIcon.SetData(_shopInfo.itemId, string.Empty, true);
        ItemStaticInfo staticInfo = ConfigManager.inst.DB_Items.GetItem(_shopInfo.itemId);
        if (staticInfo != null)
        {
            _labelTitle.text = staticInfo.LocName;
            _labelItemDescription.text = staticInfo.LocDescription;
        }

        BuilderFactory.Instance.HandyBuild(_textureMerlinCoin, MerlinTrialsPayload.Instance.MerlinCoinImagePath);
    }
}
