/*
 * Fills a reward slot and lets item rewards show a tip on press or click. Setup keeps the reward
 * and, when it is a ConsumableReward, a typed reference that the tip handlers and background use;
 * other rewards get no tips and a normal background. The reward's IsTexture picks either a built
 * texture or the sprite for the icon.
 */
using UnityEngine;
using System;

public class QuestRewardSlotEmpire : MonoBehaviour
{
    QuestReward _reward;
    ConsumableReward _itemReward;
    public UITexture background;
    [SerializeField]
    private Panel panel;

    public void Setup(QuestReward reward)
    {
        _reward = reward;
        panel.icon.spriteName = reward.GetRewardIconName();
        _itemReward = reward as ConsumableReward;
        // The amount comes from the raw value with short-thousands formatting.
        panel.amount.text = Utils.FormatShortThousands(reward.GetValue());
        // rewardName is optional in the panel, so it is filled only when assigned.
        if (panel.rewardName != null)
        {
            panel.rewardName.text = reward.GetRewardTypeName();
        }
        if(IsTexture)
        {
            BuilderFactory.Instance.HandyBuild(panel.itemIcon, reward.GetRewardIconName(), null, true);
            NGUITools.SetActive(panel.icon.gameObject, false);
            NGUITools.SetActive(panel.itemIcon.gameObject, true);
        }
        else 
        {
            NGUITools.SetActive(panel.icon.gameObject, true);
            NGUITools.SetActive(panel.itemIcon.gameObject, false);
        }
        UpdateBg();
    }

    public void OnItemPress()
    {
        if (_itemReward != null)
        {
            Utils.DelayShowTip(_itemReward.consumableItem.internalId, transform, 0, 0);
        }
    }

    /// <summary>
    /// Does nothing without a background. Item rewards get the item's own background, and others
    /// get the normal one for 0.
    /// </summary>
    void UpdateBg()
    {
        if (background != null)
        {
            if (_itemReward != null)
            {
                Utils.SetItemBackground(background, _itemReward.consumableItem.internalId);
            }
            else
            {
                Utils.SetItemNormalBackground(background, 0);
            }
        }
    }

    public void OnItemRelease()
    {
        if (_itemReward != null)
        {
            Utils.StopShowItemTip();
        } 
    }

    public void OnItemClick()
    {
        if (_itemReward != null)
        {
            Utils.ShowItemTip(_itemReward.consumableItem.internalId, transform, 0, 0);
        }   
    }

	/// <summary>
	/// Reads the reward stored by Setup, so Setup must run first.
	/// </summary>
	bool IsTexture
	{
		get
		{
			return _reward.IsTexture;
		}
	}
    public void Clear()
    {
        BuilderFactory.Instance.Release(panel.itemIcon);
    }

    [System.Serializable]
    protected class Panel
    {
        public UISprite icon;
        public UILabel type;
        public UILabel amount;
        public UISprite big_icon;
        public UITexture itemIcon;
        public UILabel rewardName;
    }
}
