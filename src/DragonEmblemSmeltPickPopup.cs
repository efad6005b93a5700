/*
 * Popup for choosing how many copies of one emblem to put into the smelter. The count can be set
 * with the progress bar, with held plus and minus buttons that tween the bar, or by typing. All
 * three set _pickedCount, which OnItemUsePressed writes to the manager before pushing a smelt-data
 * change and closing.
 */
using System;
using UnityEngine;
using UI;

public class DragonEmblemSmeltPickPopup : Popup
{
  [SerializeField]
  private ItemIconRenderer _itemIcon;

  [SerializeField]
  private UIButton _buttonUse;

  [SerializeField]
  private UIProgressBar _progressBar;

  [SerializeField]
  private UILabel _labelInputCount;

  [SerializeField]
  private UIInput _inputUseCount;

  [SerializeField]
  private UILabel _labelInputMaxCount;

  private DragonEmblemInfo _emblemInfo;
  /// <summary>
  /// Offset added to the count derived from the bar; it is only ever assigned 0.
  /// </summary>
  private int _proxyMinSize;
  private int _pickedCount;
  private ProgressBarTweenProxy _proxy = new ProgressBarTweenProxy();
  /// <summary>
  /// False while a plus or minus button is held. During that time typed input does not move the
  /// bar.
  /// </summary>
  private bool _autoFix = true;

  public override void OnShow (UIControler.UIParameter orgParam)
  {
    base.OnShow (orgParam);
    Parameter param = orgParam as Parameter;
    if (param != null)
    {
      _emblemInfo = param.emblemInfo;
    }

    if (_emblemInfo != null)
    {
      // At least 1 is assumed for the initial bar position. For example, nothing picked with 4
      // available puts the bar at 0.25.
      long pickedCount = Math.Max(DragonEmblemManager.Instance.GetSmelterPickedCount(_emblemInfo.itemID), 1L);
      _proxy.MaxSize = DragonEmblemManager.Instance.GetAvailableEmblemCount(_emblemInfo.itemID);
      // A negative available count leaves the bar untouched and makes the slider give a count of
      // 0.
      if (_proxy.MaxSize < 0)
      {
        _proxyMinSize = 0;
      }
      else if (_proxy.MaxSize > 0)
      {
        _progressBar.value = (pickedCount * 1f / _proxy.MaxSize);
      }
      _labelInputMaxCount.text = "/" + _proxy.MaxSize.ToString ();
    }

    UpdateUI ();
  }

  public override void OnHide (UIControler.UIParameter orgParam)
  {
    base.OnHide (orgParam);
  }

  public void OnSliderValueChanged ()
  {
    // The bar value is scaled back to a count. With 4 available, 0.25 gives 1, and 0.6 gives 2.4,
    // which rounds to 2.
    _pickedCount = _proxy.MaxSize < 0 ? 0 : Mathf.RoundToInt (_proxy.MaxSize * _progressBar.value) + _proxyMinSize;
    _labelInputCount.text = _pickedCount.ToString ();
  }

  public void OnSliderSubtractBtnDown ()
  {
    _autoFix = false;
    _proxy.Slider = _progressBar;
    _proxy.Play (-1);
  }

  public void OnSliderSubtractBtnUp ()
  {
    _autoFix = true;
    _proxy.Stop ();
  }

  public void OnSliderPlusBtnDown ()
  {
    _autoFix = false;
    _proxy.Slider = _progressBar;
    _proxy.Play (1);
  }

  public void OnSliderPlusBtnUp ()
  {
    _autoFix = true;
    _proxy.Stop ();
  }

  public void OnInputChange ()
  {
    if (_emblemInfo == null)
    {
      return;
    }

    int size = 0;
    try
    {
      // Text that is not a number counts as 0. A number too large for an int becomes int.MaxValue
      // and is then clamped to the available count.
      size = System.Convert.ToInt32 (_inputUseCount.value);
    }
    catch (FormatException)
    {
      size = 0;
    }
    catch(OverflowException)
    {
      size = int.MaxValue;
    }

    finally
    {
      // The clamped count is written back into the input, so typing 9 with 4 available shows 4.
      _pickedCount = Mathf.Clamp (size, 0, (int)_proxy.MaxSize);
      if (_autoFix && _proxy.MaxSize > 0)
      {
        // The bar follows typed input only when no button is held and at least one emblem is
        // available.
        _progressBar.value = _pickedCount / (float)(_proxy.MaxSize);
      }
      _inputUseCount.value = _pickedCount.ToString ();
      _labelInputCount.text = _pickedCount.ToString ();
    }
  }

  public void OnClosePressed ()
  {
    UIManager.inst.ClosePopup (ID);
  }

  public void OnItemUsePressed ()
  {
    if (_emblemInfo == null)
    {
      return;
    }
    // Replaces any earlier pick of this emblem with the count now chosen (capped at the available
    // count).
    DragonEmblemManager.Instance.AddSmelterPickedCount (_emblemInfo.itemID, _pickedCount);
    DragonEmblemManager.Instance.PushSmelterDataChange (_emblemInfo);
    OnClosePressed ();
  }

  void UpdateUI ()
  {
    if (_emblemInfo == null)
    {
      return;
    }

    _itemIcon.SetData (_emblemInfo.itemID, string.Empty, true);
  }

  public class Parameter : Popup.PopupParameter
  {
    public DragonEmblemInfo emblemInfo;
  }
}
