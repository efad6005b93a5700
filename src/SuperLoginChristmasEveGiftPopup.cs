/*
 * Claim dialog for a single Christmas login day. OnShow takes the day entry and a completion
 * callback from its Parameter, and the claim button is enabled only while the day is claimable. A
 * successful claim through SuperLoginPayload reports the day number to the caller, plays the
 * collection animation for the item rewards, and closes the popup. A failed claim leaves the popup
 * open.
 */
using System;
using UI;

public class SuperLoginChristmasEveGiftPopup : Popup
{
    public UIButton receiveGiftButton;
    public UITexture giftTexture;
    public UILabel giftGreetings;

    public class Parameter : PopupParameter
    {
        public SuperLoginMainInfo mainInfo;
        public Action<int> onGiftReceived;
    }

    SuperLoginMainInfo _mainInfo;
    Action<int> _giftReceived;

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        var param = orgParam as Parameter;
        // A missing or different parameter type keeps the earlier values. With no entry, UpdateUI
        // and claiming do nothing.
        if (param != null)
        {
            _mainInfo = param.mainInfo;
            _giftReceived = param.onGiftReceived;
        }
        UpdateUI();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }
    
    public void OnClaimBtnPressed()
    {
        if (_mainInfo == null)
        {
            return;
        }
        SuperLoginPayload.Instance.ReceiveDailyReward(_mainInfo.day, "super_log_in_christmas", (ret, datd) =>
        {
            if (ret)
            {
                if (_giftReceived != null)
                {
                    // The caller is notified before the popup closes, so the calendar redraws with
                    // the claimed state.
                    _giftReceived(_mainInfo.day);
                }
                ShowGiftReceivedEffect();
                OnCloseBtnPressed();
            }
        });
    }

    private void ShowGiftReceivedEffect()
    {
        if(_mainInfo == null || _mainInfo.Rewards == null)
        {
            return;
        }

        // The animator is cleared first, so items from an earlier claim are not collected again.
        RewardsCollectionAnimator.Instance.Clear();
        foreach(var currData in _mainInfo.Rewards.rewards)
        {
            long itemId = 0;
            // Reward keys are parsed as item ids. A key that is non-numeric, zero or not found in
            // the item config is skipped.
            long.TryParse(currData.Key, out itemId);
            var itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
            if (itemId > 0 && itemInfo != null)
            {
                var item = new ItemRewardInfo.Data();
                item.icon = itemInfo.ImagePath;
                item.count = currData.Value;

                RewardsCollectionAnimator.Instance.items.Add(item);
            }
        }
        RewardsCollectionAnimator.Instance.CollectItems(false);
	}

    void UpdateUI()
    {
        if (_mainInfo == null)
        {
            return;
        }

        receiveGiftButton.isEnabled = _mainInfo.RewardState == SuperLoginPayload.DailyRewardState.CAN_GET;
        giftGreetings.text = _mainInfo.Description;

        BuilderFactory.Instance.HandyBuild(giftTexture, _mainInfo.RewardIconPath, null);
    }
}
