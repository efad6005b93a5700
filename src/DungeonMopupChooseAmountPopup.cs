/*
 * A popup for taking a chosen number of one item out of the raid chest. The most the player can
 * take is the smaller of the offered quantity and how many units fit into maxWeight. A slider,
 * plus and minus buttons and a text field stay in sync, with the slider position holding the
 * count. The _sliding flag stops the text update made by OnSliderChanged from running
 * OnInputChanged's clamping again. Place sends the count, plays the reward animation, syncs the
 * maze data and closes.
 */
using DB;
using System.Collections;
using UI;

public class DungeonMopupChooseAmountPopup : Popup
{
    public UITexture _itemIcon;
    public UILabel _itemName;
    public UILabel _itemDesc;
    public UILabel _itemValue;
    public UILabel _unitWeight;
    public UILabel _totalWeight;
    public UILabel _maxCount;
    public UISlider _slider;
    public UIInput _selectedCount;
    public UIButton _placeButton;

    private bool _sliding;
    private Parameter _param;
    private ItemStaticInfo _itemInfo;
    private int _maxItemCount;

    public class Parameter : PopupParameter
    {
        public long itemId;
        public int quantity;
        public long maxWeight;
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
        UpdateUI();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }

    private void UpdateUI()
    {
        _itemInfo = ConfigManager.inst.DB_Items.GetItem(_param.itemId);
        // Integer division of the weights gives the number of units that fit. Example: quantity
        // 10, maxWeight 250 and unit weight 40 give min(10, 6) = 6.
        _maxItemCount = (int)UnityEngine.Mathf.Min(_param.quantity, _param.maxWeight / _itemInfo.DungeonWeight);
        BuilderFactory.Instance.HandyBuild(_itemIcon, _itemInfo.ImagePath);
        _itemName.text = _itemInfo.LocName;
        _itemDesc.text = _itemInfo.LocDescription;
        _unitWeight.text = Utils.FormatThousands(_itemInfo.DungeonWeight.ToString());
        _itemValue.text = "x" + _param.quantity.ToString();
        long max = PlayerData.inst.dragonKnightData.Capacity;
        long current = DragonKnightUtils.GetDungeonData().CurrentBagCapacity;
        _totalWeight.text = current + "/" + max;
        _slider.value = 0;
        // Using max + 1 steps gives one slider stop per count from 0 to max. For a max of 6 there
        // are 7 stops at 0, 1/6, and so on up to 1.
        _slider.numberOfSteps = _maxItemCount + 1;
        _selectedCount.value = "0";
        _maxCount.text = "/" + _maxItemCount.ToString();
        // Place stays disabled until a count above zero is picked.
        _placeButton.isEnabled = false;
    }

    private void UpdateSlider(int result)
    {
        // Clamps to 0 through max and converts the count to a slider fraction. Example: 3 of 6
        // gives 0.5.
        result = UnityEngine.Mathf.Max(0, UnityEngine.Mathf.Min(result, _maxItemCount));
        var sliderResult = (float)result / _maxItemCount;
        _slider.value = sliderResult;
    }

    public void OnMinusClick()
    {
        // Rounds the slider position back to a count before stepping it down; UpdateSlider keeps
        // the result from going below 0.
        int result = UnityEngine.Mathf.RoundToInt(_slider.value * _maxItemCount);
        result -= 1;
        UpdateSlider(result);
    }

    public void OnPlusClick()
    {
        int result = UnityEngine.Mathf.RoundToInt(_slider.value * _maxItemCount);
        result += 1;
        UpdateSlider(result);
    }

    public void OnSliderChanged()
    {
        int result = UnityEngine.Mathf.RoundToInt(_slider.value * _maxItemCount);
        // With _sliding set, the text change made here does not run OnInputChanged's clamping a
        // second time.
        _sliding = true;
        _selectedCount.value = result.ToString();
        _sliding = false;
        // The weight of the chosen units is added to the current bag load to preview the new
        // total.
        long weightNeeded = result * _itemInfo.DungeonWeight;
        long max = PlayerData.inst.dragonKnightData.Capacity;
        long current = DragonKnightUtils.GetDungeonData().CurrentBagCapacity;
        _totalWeight.text = weightNeeded + current + "/" + max;
        // The total turns red once it reaches or passes capacity, so a total exactly equal to
        // capacity shows red.
        _totalWeight.color = (weightNeeded + current) < max ? UnityEngine.Color.white : UnityEngine.Color.red;
        _placeButton.isEnabled = result > 0;
    }

    public void OnInputChanged()
    {
        if (!_sliding)
        {
            // Text that does not parse becomes 0, and a value above the max is cut down to the
            // max.
            int.TryParse(_selectedCount.value, out int result);
            result = UnityEngine.Mathf.Min(result, _maxItemCount);
            _selectedCount.value = result.ToString();
            UpdateSlider(result);
        }
    }

    public void OnPlaceClick()
    {
        // The count sent is read from the slider, not from the text field.
        int result = UnityEngine.Mathf.RoundToInt(_slider.value * _maxItemCount);
        Hashtable data = new Hashtable();
        data["item_id"] = _itemInfo.internalId;
        data["num"] = result;
        MessageHub.inst.GetPortByAction("DragonKnight:getRaidChestItem").SendRequest(data,
            (ret, d) =>
            {
                if (ret)
                {
                    ItemRewardInfo.Data rewardData = new ItemRewardInfo.Data();
                    rewardData.icon = _itemInfo.ImagePath;
                    rewardData.count = result;

                    RewardsCollectionAnimator.Instance.Clear();
                    RewardsCollectionAnimator.Instance.items.Add(rewardData);
                    RewardsCollectionAnimator.Instance.CollectItems(true);

                    // The maze data is synced only after the server confirms the request.
                    DragonKnightSystem.Instance.RoomManager.SyncMazeData(DragonKnightUtils.GetDungeonData());

                    OnCloseClick();
                }
            }, true);
    }

    public void OnCloseClick()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
