/*
 * Fills one reward row with the icon sprite name, the localized type name and the value text.
 * Consumable rewards are drawn as a texture built from the same icon name with the sprite hidden,
 * while other rewards use the sprite. Clear releases the texture.
 */
using UnityEngine;

public class QuestRewardSlot : MonoBehaviour
{
    [SerializeField]
    private Panel panel;

    public void Setup(QuestReward reward)
    {
        panel.icon.spriteName = reward.GetRewardIconName();
        panel.type.text = I2.Loc.ScriptLocalization.Get(reward.GetRewardTypeName());
        panel.amount.text = reward.GetValueText();
        if (reward is ConsumableReward)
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
        public UITexture itemIcon;
    }
}
