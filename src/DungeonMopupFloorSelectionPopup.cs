/*
 * A popup for choosing how many floors to sweep, from 1 up to the allowed maximum. GetLevel maps
 * the slider position to a floor count, and UpdateSlider maps a count back to a slider position.
 * The text field and the slider stay in sync through the _sliding flag. Each slider change shows
 * the stamina the chosen count costs. Plunder turns the count into a target level counted from the
 * current level and opens the completion popup on success.
 */
using DB;
using UI;

public class DungeonMopupFloorSelectionPopup : Popup
{
    public UILabel _staminaNeeded;
    public UILabel _staminaOwned;
    public UIInput _floorSelected;
    public UILabel _floorProvided;
    public UISlider _floorSlider;
    public UIButton _minusButton;
    public UIButton _plusButton;
    public UILabel _staminaPaid;

    private bool _sliding;
    private int _maxLevelAllowed;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }

    private void UpdateUI()
    {
        _maxLevelAllowed = DragonKnightUtils.MaxMopupLevelsAllowed;
        // One step per floor. With a max of 5, the slider stops at 0, 0.25, 0.5, 0.75 and 1, which
        // stand for 1 to 5 floors.
        _floorSlider.numberOfSteps = _maxLevelAllowed;
        _floorSlider.value = 0f;
        _floorProvided.text = "/" + _maxLevelAllowed.ToString();
        _staminaOwned.text = "/" + PlayerData.inst.dragonKnightData.Spirit.ToString();
        // With a single floor allowed, stepping has nothing to change, so both buttons are
        // disabled.
        if (_maxLevelAllowed == 1)
        {
            _minusButton.isEnabled = false;
            _plusButton.isEnabled = false;
        }
    }

    private void UpdateSlider(int result)
    {
        result = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.Min(result, _maxLevelAllowed));
        // Inverse of GetLevel. Example: 3 of 5 floors gives (3 - 1) / (5 - 1) = 0.5. A max of 1 or
        // less pins the slider at 0.
        float sliderResult = _maxLevelAllowed <= 1 ? 0 : (float)(result - 1) / (_maxLevelAllowed - 1);
        _floorSlider.value = sliderResult;
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnInputValueChanged()
    {
        if (!_sliding)
        {
            // Text that does not parse becomes 0 and is then raised to the minimum of 1.
            int.TryParse(_floorSelected.value, out int result);
            result = UnityEngine.Mathf.Max(1, UnityEngine.Mathf.Min(result, _maxLevelAllowed));
            _floorSelected.value = result.ToString();
            UpdateSlider(result);
        }
    }

    public void OnSliderChanged()
    {
        int result = GetLevel();
        _sliding = true;
        _floorSelected.value = result.ToString();
        _sliding = false;
        // The stamina cost for the chosen number of floors is shown in both the needed and the
        // paid label.
        int quantity = DragonKnightUtils.GetMopupStaminaNeeded(result);
        _staminaNeeded.text = quantity.ToString();
        _staminaPaid.text = quantity.ToString();
    }

    public void OnMinusClick()
    {
        int result = GetLevel();
        result -= 1;
        UpdateSlider(result);
    }

    public void OnPlusClick()
    {
        int result = GetLevel();
        result += 1;
        UpdateSlider(result);
    }

    public void OnPlunder()
    {
        DragonKnightDungeonData data = DragonKnightUtils.GetDungeonData();
        int targetLevel = GetLevel();
        // Counts the current level as the first floor swept. Example: current level 12 and 3
        // floors give a target of 14.
        targetLevel = (int)data.CurrentLevel + targetLevel - 1;
        DragonKnightUtils.MopupMultiLevels((int)DragonKnightUtils.CurrentDungeonLevel, targetLevel, (ret) =>
        {
            if (ret)
            {
                UIManager.inst.ClosePopup(ID);
                UIManager.inst.OpenPopup("DragonKnight/DungeonMopupCompletePopup", null);
            }
        });
    }

    private int GetLevel()
    {
        // Maps the slider fraction to 1 through max. Example: value 0.75 with a max of 5 gives
        // round(0.75 * 4) + 1 = 4.
        int result = UnityEngine.Mathf.RoundToInt(_floorSlider.value * (_maxLevelAllowed - 1));
        result += 1;
        return result;
    }
}
