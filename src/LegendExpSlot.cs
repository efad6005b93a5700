/*
 * Shows one potion type in the picker: its icon, how many are owned and how much experience each
 * gives. SetData must be called first, with a non-null item, because UpdateUI reads it straight
 * away. A press hands the item to the stored callback.
 */
using UI;
using UnityEngine;

public class LegendExpSlot : MonoBehaviour
{
    [SerializeField]
    UITexture m_Icon;
    [SerializeField]
    UILabel m_Count;
    [SerializeField]
    UILabel m_Gain;

    ItemStaticInfo m_ItemInfo = null;
    System.Action<ItemStaticInfo> m_Callback;

    /// <summary>
    /// Does nothing until a callback has been set.
    /// </summary>
    public void OnSlotPressed()
    {
        if (m_Callback != null)
        {
            m_Callback(m_ItemInfo);
        }
    }

    public void SetData(ItemStaticInfo itemInfo, System.Action<ItemStaticInfo> callback)
    {
        m_ItemInfo = itemInfo;
        m_Callback = callback;
        UpdateUI();
    }

    public ItemStaticInfo GetItemStaticInfo()
    {
        return m_ItemInfo;
    }

    void UpdateUI()
    {
        // The owned count is read when the slot is drawn, so it only changes when SetData runs
        // again.
        long count = ItemBag.Instance.GetItemCount(m_ItemInfo.internalId);
        int gain = (int)m_ItemInfo.Value;
        BuilderFactory.Instance.HandyBuild(m_Icon, m_ItemInfo.ImagePath, null, true, false, string.Empty);
        SetCount(count);
        SetGain(gain);
    }

    /// <summary>
    /// Labels are optional; a missing one is skipped.
    /// </summary>
    void SetCount(long count)
    {
        if (m_Count != null)
        {
            m_Count.text = string.Format("x {0}", count);
        }
    }

    void SetGain(int gain)
    {
        if (m_Gain != null)
        {
            m_Gain.text = string.Format("+ {0} EXP", Utils.FormatThousands(gain.ToString()));
        }
    }
}
