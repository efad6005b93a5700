/*
 * Shows one inventory item as a selectable slot with an icon, quality frame, equipped mark and
 * optional freeze timer. Slots that share a Group act like radio buttons: Selected broadcasts
 * through the group, and each slot's OnReceived turns its highlight on only if it was the sender.
 * The click callback then receives the item.
 */
using UnityEngine;

public delegate void OnHeroItemSlotClicked(DB.InventoryItemData itemData);

public class HeroItemSlot : MonoBehaviour
{
    public UITexture m_Icon;
    public UITexture m_Quality;
    public GameObject m_Checked;
    public UISprite m_Highlight;
    public UILabel m_FreezeTime;
    private DB.InventoryItemData m_ItemData;
    private OnHeroItemSlotClicked OnSlotClicked;
    /// <summary>
    /// Each slot owns its own member, and SetData puts it in the shared group.
    /// </summary>
    private GroupMember m_GroupMember = new GroupMember();

    public void SetData(DB.InventoryItemData itemData, Group group, OnHeroItemSlotClicked onSlotClicked)
    {
        m_ItemData = itemData;
        m_GroupMember.SetGroup(group);
        OnSlotClicked = onSlotClicked;
        m_GroupMember.OnReceived += OnReceived;
        // With null itemData the slot still joins the group and keeps the callback, but draws
        // nothing.
        if (itemData != null)
        {
            UpdateUI();
            m_Highlight.gameObject.SetActive(false);
            BuilderFactory.Instance.HandyBuild(m_Icon, itemData.equipment.ImagePath, null);
            BuilderFactory.Instance.HandyBuild(m_Quality, itemData.equipment.QualityImagePath, null);
            if (m_FreezeTime != null)
            {
                m_FreezeTime.text = itemData.FreezeTime;
                NGUITools.SetActive(m_FreezeTime.gameObject, itemData.IsFreeze);
            }
        }
    }

    public DB.InventoryItemData ItemData
    {
        get { return m_ItemData; }
    }

    public void UpdateUI()
    {
        // The equipped mark follows m_ItemData.isEquipped.
        SetChecked(m_ItemData.isEquipped);
    }

    public DB.InventoryItemData GetData()
    {
        return m_ItemData;
    }

    public void OnClicked()
    {
        Selected();
    }

    public void OnItemPress()
    {
        // Pressing starts a delayed tip for this item, and OnItemRelease stops it.
        Utils.DelayShowTip(m_ItemData.equipment.itemID, transform, m_ItemData.itemId);
    }

    public void OnItemRelease()
    {
        Utils.StopShowItemTip();
    }

    public void Selected()
    {
        // Broadcast the selection event
        m_GroupMember.Send(null);
        if (OnSlotClicked != null)
        {
            OnSlotClicked(m_ItemData);
        }
    }

    private void OnReceived(GroupMember sender, object data)
    {
        bool check = sender == m_GroupMember;
        this.m_Highlight.gameObject.SetActive(check);
    }

    private void SetChecked(bool check)
    {
        if (m_Checked)
            m_Checked.SetActive(m_ItemData.isEquipped);
    }
}
