/*
 * Lets the player pick how many cheer-up items to spend on one alliance, then sends that bet to
 * the server. OnShow reads the type, index and alliance from its parameter. It derives the allowed
 * range from the number of items held and a minimum, and starts the pick at that minimum. The
 * slider, the text input and the hold-to-repeat plus and minus buttons all write the shared
 * _pickedPropsAmount, clamped to that range, and UpdateSliderContent copies it back into the
 * input. Confirming may first ask the player to confirm in a message box, then posts the input's
 * value and closes the popup on success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class PeakednessBattleCheerupConfirmPopup : UI.Popup
{
    /// <summary>
    /// Carries the round type, slot index and alliance for the cheer-up. The type and index go back
    /// to the server unchanged in the request.
    /// </summary>
    public class Parameter : UI.Popup.PopupParameter
    {
        public int type;
        public int index;
        public PeakednessBattleGroupAllianceData cheerupAllianceData;
    }

    [SerializeField]
    private UILabel _labelSupportKingdom;
    [SerializeField]
    private UILabel _labelSupportedAlliance;
    [SerializeField]
    private UILabel _labelYouHave;
    [SerializeField]
    private UILabel _labelCheerOn;
    [SerializeField]
    private UILabel _labelTotalYouHave;
    [SerializeField]
    private UITexture _textureCheerProps;
    [SerializeField]
    private UIProgressBar _progress;
    [SerializeField]
    private UILabel _labelCheerupHint;
    [SerializeField]
    private UIInput _inputField;
    [SerializeField]
    private UIButton _buttonConfirm;

    /// <summary>
    /// _maxPropsAmount and _minPropsAmount bound the pick. Every input path clamps
    /// _pickedPropsAmount into that range.
    /// </summary>
    private int _maxPropsAmount;
    private int _minPropsAmount;
    private int _pickedPropsAmount;

    private int _type;
    private int _index;
    private PeakednessBattleGroupAllianceData _cheerupAllianceData;

    /// <summary>
    /// Moves the slider while a plus or minus button is held. OnShow sets its MaxSize to the width
    /// of the range.
    /// </summary>
    private ProgressBarTweenProxy _proxy = new ProgressBarTweenProxy();

    private const string FIRST_TIME_CHEERUP_FLAG = "first_time_cheerup_flag";

    /// <summary>
    /// False while a plus or minus button is held, so typed-input handling does not reposition the
    /// slider during that time.
    /// </summary>
    private bool _autoFix = true;
    
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;
        // If the parameter is missing or of another type, the type, index and alliance from the
        // previous show are kept.
        if (param != null)
        {
            _type = param.type;
            _index = param.index;
            _cheerupAllianceData = param.cheerupAllianceData;
        }

        _maxPropsAmount = (int)PeakednessBattlePayload.Instance.CheerupShopCostItemCurrentCount;
        // For type 0, an alliance with no cheer-ups yet needs at least the configured limit; in
        // every other case the minimum is 1. E.g. type 0, cheerupCount 0 and limit 50 give a range
        // of 50 up to the held count.
        _minPropsAmount = (_type == 0 && _cheerupAllianceData.cheerupCount <= 0) ? PeakednessBattlePayload.Instance.GetCheerupLimitAmount(_type) : 1;
        _proxy.MaxSize = _maxPropsAmount - _minPropsAmount;
        _pickedPropsAmount = _minPropsAmount;
        // Slider position 0 stands for the minimum amount, which matches the pick set just above.
        _progress.value = 0f;

        // Paired with the removal in OnHide, so repeated shows do not stack handlers.
        _progress.onDragFinished += this.OnSliderDragFinish;

        UpdateUI();

        UpdateSliderContent();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        _progress.onDragFinished -= this.OnSliderDragFinish;
    }

    private void UpdateUI()
    {
        if (_cheerupAllianceData != null)
        {
            Dictionary<string, string> keyParam = new Dictionary<string, string>();
            keyParam.Add("0", _cheerupAllianceData.worldId.ToString());
            _labelSupportKingdom.text = global::I2.Loc.ScriptLocalization.GetWithPara("id_kingdom_number", keyParam, true);
            keyParam.Clear();
            keyParam.Add("0", string.Format("({0}){1}", _cheerupAllianceData.allianceTag, _cheerupAllianceData.allianceName));
            _labelSupportedAlliance.text = global::I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_represent_alliance_status", keyParam, true);
            string prop = Utils.FormatThousands(PeakednessBattlePayload.Instance.CheerupShopCostItemCurrentCount.ToString());
            _labelYouHave.text = prop;
            _labelTotalYouHave.text = string.Format("/{0}", prop);
            _labelCheerOn.text = Utils.FormatThousands(_cheerupAllianceData.cheerupCount.ToString());

            // The minimum-support hint appears only for type 0 with a positive limit and an
            // alliance not yet cheered. In every other case the hint is cleared.
            if (_type == 0)
            {
                int limitAmount = PeakednessBattlePayload.Instance.GetCheerupLimitAmount(_type);
                if (limitAmount > 0 && _cheerupAllianceData.cheerupCount <= 0)
                {
                    keyParam.Clear();
                    keyParam.Add("0", limitAmount.ToString());
                    keyParam.Add("1", PeakednessBattlePayload.Instance.CheerupShopCostItemName);
                    _labelCheerupHint.text = global::I2.Loc.ScriptLocalization.GetWithPara("event_kingdom_conquest_preliminary_minimum_support_description", keyParam, true);
                }
                else
                {
                    _labelCheerupHint.text = string.Empty;
                }
            }
            else
            {
                _labelCheerupHint.text = string.Empty;
            }
        }

        // The item image is loaded even when no alliance data is set.
        BuilderFactory.Instance.HandyBuild(_textureCheerProps, PeakednessBattlePayload.Instance.CheerupShopCostItemImagePath, null, true, false, string.Empty);
    }

    public void OnCloseButtonClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnConfirmButtonClick()
    {
        // The flag defaults to 1. While it is unset and the alliance has no cheer-ups, Cheerup
        // runs only from the message box's yes button.
        int isFirstTime = PlayerPrefsEx.GetInt(FIRST_TIME_CHEERUP_FLAG, 1);
        if (isFirstTime == 1 && _cheerupAllianceData.cheerupCount <= 0)
        {
            MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
            param.title = Utils.XLAT("id_uppercase_confirm");
            param.content = Utils.XLAT("event_kingdom_conquest_support_cannot_cancel_description");
            param.no = Utils.XLAT("id_uppercase_cancel");
            param.yes = Utils.XLAT("id_uppercase_confirm");
            param.yesCallback = () =>
            {
                Cheerup();
            };
            UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
        }
        else
        {
            Cheerup();
        }        
    }

    private void Cheerup()
    {
        long betNumber = 0;
        // The amount sent is parsed from the input's value, not taken from _pickedPropsAmount.
        // UpdateSliderContent keeps the two equal, and text that does not parse sends 0.
        long.TryParse(_inputField.value, out betNumber);

        Hashtable postData = new Hashtable();
        postData.Add("type", _type);
        postData.Add("index", _index);
        postData.Add("bet_number", betNumber);
        // On success, listeners of OnCheerupSupportSuccess receive the type; the cheer-up dialog
        // uses this to reload its tab. A toast is then shown and the popup closes. A failed
        // request leaves the popup open.
        MessageHub.inst.GetPortByAction("anniversary2:betAllianceByIndex").SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
                if (PeakednessBattlePayload.Instance.OnCheerupSupportSuccess != null)
                {
                    PeakednessBattlePayload.Instance.OnCheerupSupportSuccess(_type);
                }
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_support_success"));
                OnCloseButtonClick();
            }
        });
    }

    private void OnSliderDragFinish()
    {
        // Maps the slider's 0..1 value onto the range and rounds it. E.g. min 50, max 150 and
        // value 0.25 give 75.
        int amount = Mathf.RoundToInt((_maxPropsAmount - _minPropsAmount) * _progress.value + _minPropsAmount);
        if (amount != _pickedPropsAmount)
        {
            _pickedPropsAmount = amount;
            _pickedPropsAmount = Mathf.Clamp(_pickedPropsAmount, _minPropsAmount, _maxPropsAmount);
            UpdateSliderContent();
        }
    }

    /// <summary>
    /// Writes the pick into both the input's value and text, then sets the slider's state from how
    /// many items are held compared with the minimum.
    /// </summary>
    private void UpdateSliderContent()
    {
        _inputField.value = _pickedPropsAmount.ToString();
        _inputField.text = _pickedPropsAmount.ToString();

        // Holding fewer items than the minimum disables the slider at 0. Holding exactly the
        // minimum pins it at 1.
        if(PeakednessBattlePayload.Instance.CheerupShopCostItemCurrentCount < _minPropsAmount)
        {
            _progress.value = 0f;
            _progress.enabled = false;
        }
        else if (PeakednessBattlePayload.Instance.CheerupShopCostItemCurrentCount == _minPropsAmount)
        {
            _progress.value = 1f;
            _progress.enabled = true;
        }
        else
        {
            _progress.enabled = true;
        }
    }

    public void OnInputChange()
    {
        int amount = 0;
        try
        {
            // Non-numeric text counts as 0 and too-large numbers as int.MaxValue, so the clamp in
            // finally turns them into the minimum and the maximum.
            amount = Convert.ToInt32(_inputField.value);
        }
        catch (FormatException)
        {
            amount = 0;
        }
        catch (OverflowException)
        {
            amount = int.MaxValue;
        }
        finally
        {
            _pickedPropsAmount = Mathf.Clamp(amount, _minPropsAmount, _maxPropsAmount);
            // The slider is moved to match only when no button is held and the range is non-zero;
            // the zero check avoids dividing by zero.
            if (_autoFix && _maxPropsAmount - _minPropsAmount != 0)
            {
                _progress.value = (_pickedPropsAmount - _minPropsAmount) / (float)(_maxPropsAmount - _minPropsAmount);
            }
            UpdateSliderContent();
        }
    }

    public void OnSliderValueChanged()
    {
        int amount = Mathf.RoundToInt((_maxPropsAmount - _minPropsAmount) * _progress.value + _minPropsAmount);
        if (amount != _pickedPropsAmount)
        {
            _pickedPropsAmount = Mathf.Clamp(amount, _minPropsAmount, _maxPropsAmount);
            // Snaps the slider to the exact position of the clamped whole amount, so it rests on a
            // value the pick can take.
            _progress.value = (_pickedPropsAmount - _minPropsAmount) / (float)(_maxPropsAmount - _minPropsAmount);
            UpdateSliderContent();
        }
    }

    public void OnSliderSubtractBtnDown()
    {
        // Holding minus hands the slider to the proxy and starts moving it downward.
        _autoFix = false;
        _proxy.Slider = _progress;
        _proxy.Play(-1);
    }

    public void OnSliderSubtractBtnUp()
    {
        // Releasing restores _autoFix, stops the proxy and rewrites the input and slider state
        // from the current pick.
        _autoFix = true;
        _proxy.Stop();
        UpdateSliderContent();
    }

    public void OnSliderPlusBtnDown()
    {
        // Holding plus hands the slider to the proxy and starts moving it upward.
        _autoFix = false;
        _proxy.Slider = _progress;
        _proxy.Play(1);
    }

    public void OnSliderPlusBtnUp()
    {
        _autoFix = true;
        _proxy.Stop();
        UpdateSliderContent();
    }
}
