using System;
using UnityEngine;

/// <summary>
/// One reward of the DIY lottery picker (left: the picked slots, right: the candidates): item icon
/// and amount, and a mark when picked. A tap picks or unpicks it, a press shows its tips.
/// </summary>
public class LotteryDiyItemRenderer : MonoBehaviour
{
    public UITexture icon;
    public UILabel count;
    public GameObject pickedMark;
    public GameObject emptyMark;

    public Action<LotteryDiyBaseData.RewardData> onItemSinglePressed;
    public Action<LotteryDiyBaseData.RewardData, LotteryDiyPayload.LotteryArea, Vector3> onItemTipsDisplay;

    private LotteryDiyBaseData.RewardData _rewardData;
    private LotteryDiyPayload.LotteryArea _lotteryArea;

    public LotteryDiyBaseData.RewardData RewardData
    {
        get { return _rewardData; }
    }

    /// <summary>
    /// Null data shows an empty slot.
    /// </summary>
    public void SetData(LotteryDiyBaseData.RewardData rewardData, LotteryDiyPayload.LotteryArea lotteryArea)
    {
        _rewardData = rewardData;
        _lotteryArea = lotteryArea;
        bool empty = rewardData == null;
        if (emptyMark != null)
            emptyMark.SetActive(empty);
        if (icon != null)
        {
            icon.gameObject.SetActive(!empty);
            if (!empty)
            {
                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(rewardData.itemId);
                if (info != null)
                    BuilderFactory.Instance.HandyBuild(icon, info.ImagePath, null, true, false);
            }
        }
        if (count != null)
            count.text = empty ? string.Empty : "X" + Utils.FormatThousands(rewardData.number.ToString());
        UpdateLotteryItemStatus(false);
    }

    public void UpdateLotteryItemStatus(bool picked)
    {
        if (pickedMark != null)
            pickedMark.SetActive(picked);
    }

    public void OnClick()
    {
        if (onItemSinglePressed != null)
            onItemSinglePressed(_rewardData);
    }

    public void OnPress(bool pressed)
    {
        if (pressed && _rewardData != null && onItemTipsDisplay != null)
            onItemTipsDisplay(_rewardData, _lotteryArea, transform.localPosition);
    }
}
