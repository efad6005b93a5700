/*
 * Popup where the player chooses how many of one item to add to the smelting picks. The count can
 * come from the slider, from holding the plus and minus buttons, or from a typed number. The upper
 * limit is the owned amount minus what is already picked for that item. Confirming adds the count
 * to the shared picks, raises the change event that refreshes the dialog and the pick slots, and
 * then closes the popup.
 */
using DB;
using System;
using UI;
using UnityEngine;


public class ValhallaStoreSmelterPickPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public AllianceHeroHallSmelterInfo smelterInfo;
    }

    [SerializeField] private ItemIconRenderer _itemIcon;
    [SerializeField] private UIButton _buttonUse;
    [SerializeField] private UIProgressBar _progressBar;
    [SerializeField] private UILabel _labelInputCount;
    [SerializeField] private UIInput _inputUseCount;
    [SerializeField] private UILabel _labelInputMaxCount;

    private AllianceHeroHallSmelterInfo _smelterInfo;
    private int _proxyMinSize;
    private int _pickedCount;
    /// <summary>
    /// False while a plus or minus button is held, so OnInputChange does not rewrite the bar value
    /// that the tween proxy is driving.
    /// </summary>
    private bool _autoFix = true;
    private ProgressBarTweenProxy _proxy = new ProgressBarTweenProxy();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter param = orgParam as Parameter;
        if (param != null)
        {
            _smelterInfo = param.smelterInfo;
        }

        if (_smelterInfo != null)
        {
            // The room left for this item is the owned count minus what is already in the picks.
            // For example, 10 owned with 4 picked leaves 6.
            _proxy.MaxSize = ItemBag.Instance.GetItemCount(_smelterInfo.disbandItemId) - ValhallaPayload.Instance.GetSmelterPickedCount(_smelterInfo.disbandItemId);
            if (_proxy.MaxSize < 0)
            {
                _proxyMinSize = 0;
            }
            else if (_proxy.MaxSize > 0)
            {
                // Starts the bar at one item, for example 1/6 for a limit of 6.
                _progressBar.value = (1) / (float)_proxy.MaxSize;
            }

            _labelInputMaxCount.text = "/" + _proxy.MaxSize.ToString();
        }

        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    public void OnSliderValueChanged()
    {
        // Maps the bar to a count by rounding the limit times the bar value. With a limit of 6 and
        // a value of 0.5 this gives 3.
        _pickedCount = _proxy.MaxSize >= 0 ? Mathf.RoundToInt(_proxy.MaxSize * _progressBar.value) + _proxyMinSize : 0;
        _labelInputCount.text = _pickedCount.ToString();
        _inputUseCount.value = _pickedCount.ToString();
        _buttonUse.isEnabled = _pickedCount > 0;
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
        _autoFix = false;
        _proxy.Slider = _progressBar;
        _proxy.Play(1);
    }

    public void OnSliderPlusBtnUp()
    {
        _autoFix = true;
        _proxy.Stop();
    }

    public void OnInputChange()
    {
        if (_smelterInfo == null)
        {
            return;
        }

        int num2Pick = 0;
        try
        {
            num2Pick = Convert.ToInt32(_inputUseCount.value);
        }
        catch (FormatException)
        {
            num2Pick = 0;
        }
        catch (OverflowException)
        {
            num2Pick = Int32.MaxValue;
        }
        finally
        {
            // Text that does not parse becomes 0, and too large a number becomes Int32.MaxValue;
            // both then go through the clamp. So input "abc" turns into 1. With a limit of 6,
            // input 99 turns into 7 for the bar and then 6 after the cap below.
            _pickedCount = Mathf.Clamp(num2Pick, 1, (int)_proxy.MaxSize + 1);
            if (_autoFix && _proxy.MaxSize > 0)
            {
                _progressBar.value = _pickedCount / (float)_proxy.MaxSize;
            }

            if (_pickedCount > _proxy.MaxSize)
            {
                _pickedCount = (int)_proxy.MaxSize;
            }

            // Writes the corrected count back into both the input field and the label.
            _inputUseCount.value = _pickedCount.ToString();
            _labelInputCount.text = _pickedCount.ToString();
            _buttonUse.isEnabled = _pickedCount > 0;
        }
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnItemUsePressed()
    {
        if (_smelterInfo == null)
        {
            return;
        }

        // Adds to any count already picked for this item. The push then fires OnSmelterDataChanged
        // for the dialog and every pick slot.
        ValhallaPayload.Instance.AddSmelterPickedCount(_smelterInfo.disbandItemId, _pickedCount);
        ValhallaPayload.Instance.PushSmelterDataChange(_smelterInfo);
        OnClosePressed();
    }

    private void UpdateUI()
    {
        if (_smelterInfo == null)
        {
            return;
        }

        _itemIcon.SetData(_smelterInfo.disbandItemId, string.Empty, true);
    }
}
