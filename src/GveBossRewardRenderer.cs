/*
 * Shows one reward's item icon and localized name; when the item id is not found, the prefab's
 * existing content is left unchanged.
 */
using UnityEngine;

public class GveBossRewardRenderer : MonoBehaviour
{
    public UITexture m_ItemIcon;
    public UILabel m_ItemName;

    public void SetData(Reward.RewardsValuePair reward)
    {
        var item = ConfigManager.inst.DB_Items.GetItem(reward.internalID);
        if (item != null)
        {
            BuilderFactory.Instance.HandyBuild(m_ItemIcon, item.ImagePath, null, true, false, string.Empty);
            m_ItemName.text = item.LocName;
        }
    }
}
