/*
 * Holds one staged potion and a count, or stands empty when the item is null. It also shows owned
 * counts in the menu dialog. A press passes the held item, or null, to the callback.
 */
using UnityEngine;

public class LegendExpUseSlot : MonoBehaviour
{
    [SerializeField]
    UITexture m_Icon;
    [SerializeField]
    UILabel m_Count;

    ItemStaticInfo m_ItemInfo = null;
    /// <summary>
    /// Staged count in the exp dialog, owned count in the menu dialog.
    /// </summary>
    long m_UseCount;
    System.Action<ItemStaticInfo> m_Callback;

    public void OnSlotPressed()
    {
        if (m_Callback != null)
        {
            m_Callback(m_ItemInfo);
        }
    }

    public void SetData(ItemStaticInfo itemInfo, long useCount, System.Action<ItemStaticInfo> callback)
    {
        m_ItemInfo = itemInfo;
        m_UseCount = useCount;
        m_Callback = callback;
        UpdateUI();
    }

    public ItemStaticInfo GetItemStaticInfo()
    {
        return m_ItemInfo;
    }

    /// <summary>
    /// Keeps the item and callback and redraws with the new count.
    /// </summary>
    public void SetUseCount(long useCount)
    {
        m_UseCount = useCount;
        UpdateUI();
    }

    public long GetUseCount()
    {
        return m_UseCount;
    }

    void UpdateUI()
    {
        // An empty slot shows the placeholder texture but still displays its count, normally "x
        // 0".
        string icon = m_ItemInfo != null?m_ItemInfo.ImagePath : "Texture/Legend/hero_exp_potion_slot_empty";
        BuilderFactory.Instance.HandyBuild(m_Icon, icon, null, true, false, string.Empty);
        SetCount(m_UseCount);
    }

    void SetCount(long count)
    {
        if (m_Count != null)
        {
            m_Count.text = string.Format("x {0}", count);
        }
    }
}
