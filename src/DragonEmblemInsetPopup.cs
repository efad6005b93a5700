/*
 * Lists the bag emblems of the slot's emblem type that are not fully embedded, lets the player
 * pick one, and asks DragonEmblemManager to embed it at the parameter's slot index. OnOpen keeps
 * the parameter, OnShow rebuilds the rows through UpdateUI, and OnHide and OnClose destroy them.
 * The first row starts selected, and the inset button is enabled only while a row is selected.
 * With no rows, the empty tip and the compose button show instead.
 */
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// Picks a free emblem of the slot's emblem type from the bag and embeds it into the empty emblem
/// slot of a dragon skill-bar slot ("dragon:emblemEmbed" through DragonEmblemManager). Without a
/// fitting emblem it offers the compose dialog.
/// </summary>
public class DragonEmblemInsetPopup : Popup
{
    public class Parameter : UI.Popup.PopupParameter
    {
        public long emblemType;
        public int slotIndex;
        public long skillID;
    }

    public UILabel title;
    public UIScrollView scrollView;
    public UIGrid grid;
    public GameObject itemTemplate;
    public GameObject emptyTip;
    public UIButton insetButton;
    public UIButton composeButton;

    private Parameter m_Parameter;
    /// <summary>
    /// Rows cloned from itemTemplate under grid. ClearItems destroys them and resets m_Selected, so
    /// the list and the selection are always cleared together.
    /// </summary>
    private readonly List<DragonEmblemItemSlot> m_Items = new List<DragonEmblemItemSlot>();
    private DragonEmblemItemSlot m_Selected;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // Null when the popup is opened with another parameter type. GetFreeEmblems then returns
        // an empty list and OnInsetPressed does nothing.
        m_Parameter = orgParam as Parameter;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        if (itemTemplate != null)
        {
            itemTemplate.SetActive(false);
        }
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearItems();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        ClearItems();
    }

    /// <summary>
    /// The emblems of the slot's type that are in the bag and not embedded, best quality and level
    /// first.
    /// </summary>
    List<DragonEmblemInfo> GetFreeEmblems()
    {
        List<DragonEmblemInfo> result = new List<DragonEmblemInfo>();
        List<ConsumableItemData> items = ItemBag.Instance.GetDragonEmblemItems();
        if (items == null || m_Parameter == null)
        {
            return result;
        }
        for (int i = 0; i < items.Count; i++)
        {
            DragonEmblemInfo info = ConfigManager.inst.DB_DragonEmblem.GetInfoByItemID(items[i].internalId);
            // An item counts only when its config entry exists, its type matches, and the manager
            // reports at least one available copy.
            if (info != null && info.emblemType == m_Parameter.emblemType
                && DragonEmblemManager.Instance.GetAvailableEmblemCount(items[i].internalId) > 0)
            {
                result.Add(info);
            }
        }
        // Sorts by quality descending, then by level descending. For example, quality 3 level 1,
        // quality 3 level 5 and quality 2 level 9 come out as 3/5, 3/1, 2/9.
        result.Sort((a, b) => b.quality != a.quality ? b.quality.CompareTo(a.quality) : b.level.CompareTo(a.level));
        return result;
    }

    void UpdateUI()
    {
        // Clearing first keeps repeated calls from stacking duplicate rows.
        ClearItems();
        if (title != null && m_Parameter != null)
        {
            title.text = Utils.XLAT(DragonEmblemManager.Instance.GetTypeName(m_Parameter.emblemType));
        }
        List<DragonEmblemInfo> emblems = GetFreeEmblems();
        for (int i = 0; i < emblems.Count; i++)
        {
            GameObject go = NGUITools.AddChild(grid.gameObject, itemTemplate);
            go.SetActive(true);
            DragonEmblemItemSlot slot = go.GetComponent<DragonEmblemItemSlot>();
            // m_Parameter is never null here: a null parameter yields an empty list, so the loop
            // body does not run.
            slot.SetData(emblems[i], m_Parameter.skillID, OnItemSelected);
            m_Items.Add(slot);
        }
        grid.Reposition();
        if (scrollView != null)
        {
            scrollView.ResetPosition();
        }
        if (emptyTip != null)
        {
            emptyTip.SetActive(emblems.Count == 0);
        }
        if (composeButton != null)
        {
            composeButton.gameObject.SetActive(emblems.Count == 0);
        }
        m_Selected = m_Items.Count > 0 ? m_Items[0] : null;
        if (m_Selected != null)
        {
            // m_Selected is already set to the first row, so the inset button works without a tap;
            // the toggle only marks that row visibly.
            m_Selected.m_Toggle.value = true;
        }
        UpdateButton();
    }

    void OnItemSelected(DragonEmblemItemSlot slot)
    {
        m_Selected = slot;
        UpdateButton();
    }

    void UpdateButton()
    {
        if (insetButton != null)
        {
            insetButton.isEnabled = m_Selected != null;
        }
    }

    void ClearItems()
    {
        for (int i = 0; i < m_Items.Count; i++)
        {
            if (m_Items[i] != null)
            {
                // Detaching before Destroy takes the row out of the grid at once, because Destroy
                // takes effect only at the end of the frame. This keeps a Reposition in the same
                // frame from counting it.
                m_Items[i].transform.parent = null;
                Object.Destroy(m_Items[i].gameObject);
            }
        }
        m_Items.Clear();
        m_Selected = null;
    }

    public void OnInsetPressed()
    {
        if (m_Selected == null || m_Parameter == null)
        {
            return;
        }
        // The callback plays the embed sound and closes the popup.
        DragonEmblemManager.Instance.RequestEmbedOrRemove(m_Selected.EmblemInfo.itemID, m_Parameter.slotIndex, () =>
        {
            AudioManager.Instance.StopAndPlaySound("sfx_city_gemstone_embed");
            OnClosePressed();
        });
    }

    public void OnComposePressed()
    {
        // The popup is closed before the compose dialog opens. The slot index falls back to -1
        // when there is no parameter, and index is always -1.
        OnClosePressed();
        UIManager.inst.OpenDlg("DragonEmblem/DragonEmblemComposeDialog", new DragonEmblemComposeDialog.Parameter
        {
            index = -1,
            slotIndex = m_Parameter != null ? m_Parameter.slotIndex : -1
        });
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
