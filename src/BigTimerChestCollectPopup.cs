/*
 * Shows the chest's item and a countdown driven by the Oscillator's once-a-second event. OnShow
 * subscribes to that event after one immediate tick, and OnHide removes it. The countdown compares
 * endTime with server time, so it stays right however long the popup was away. Opening sends the
 * request and closes the popup at once. The reward animation and onChestOpen run later from the
 * reply, using the item id and count copied beforehand.
 */
using System;
using System.Collections;
using UI;
using UnityEngine;

/// <summary>
/// The big timer chest: its reward and the time left to open it. Opening it
/// (gift:openBigTimerChest) plays the reward fly-in, tells onChestOpen and closes the popup; the
/// popup closes by itself when the time runs out.
/// </summary>
public class BigTimerChestCollectPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public long itemId;
        public int itemCount;
        /// <summary>Seconds left when opened, and the server time it ends.</summary>
        public long time;
        public long endTime;
    }

    public UITexture itemIcon;
    public UITexture itemBackground;
    public UILabel itemName;
    public UILabel itemCount;
    public UILabel timeLabel;

    /// <summary>Told once the chest has been opened.</summary>
    public Action onChestOpen;

    private Parameter _param;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // A missing parameter gives a default one with endTime 0, which closes the popup on the
        // first tick.
        _param = orgParam as Parameter ?? new Parameter();
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(_param.itemId);
        if (info != null)
        {
            if (itemIcon != null)
                BuilderFactory.Instance.HandyBuild(itemIcon, info.ImagePath, null);
            if (itemBackground != null)
                Utils.SetItemBackground(itemBackground, _param.itemId);
            if (itemName != null)
                Utils.SetItemName(itemName, _param.itemId);
        }
        if (itemCount != null)
            itemCount.text = "X " + _param.itemCount;
        // One immediate tick fills the label before the first second event arrives.
        OnSecond(NetServerTime.inst.ServerTimestamp);
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        // Guarded because the Oscillator may no longer exist when the popup hides.
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= OnSecond;
    }

    void OnSecond(int serverTime)
    {
        // Example: endTime 1000 at server time 940 shows 60 seconds left; at 1000 or later the
        // label shows zero and the popup closes.
        long left = _param.endTime - serverTime;
        if (timeLabel != null)
            timeLabel.text = Utils.FormatTime(Math.Max(0, left), false, false, true);
        if (left <= 0)
            Close();
    }

    public void OnOpenChestClicked()
    {
        // Copied into locals because the popup has closed by the time the reply arrives.
        long itemId = _param.itemId;
        int count = _param.itemCount;
        MessageHub.inst.GetPortByAction(PortType.GIFT_OPEN_BIG_TIMER_CHEST).SendRequest(Utils.Hash("uid", PlayerData.inst.uid), (ret, data) =>
        {
            if (!ret)
                return;
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
            if (info != null)
            {
                ItemRewardInfo.Data reward = new ItemRewardInfo.Data();
                reward.icon = info.ImagePath;
                reward.count = count;
                reward.itemId = itemId;
                // The animator is cleared first so that only this chest's reward flies.
                RewardsCollectionAnimator.Instance.Clear();
                RewardsCollectionAnimator.Instance.items.Add(reward);
                RewardsCollectionAnimator.Instance.CollectItems(true);
            }
            if (onChestOpen != null)
                onChestOpen();
        }, true);
        // Closes without waiting for the reply; a failed request shows nothing and does not call
        // onChestOpen.
        Close();
    }

    public void OnCloseClicked()
    {
        Close();
    }
}
