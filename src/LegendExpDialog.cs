/*
 * Lets the player stage experience potions for one legend, preview the experience they would add,
 * and send the whole batch to the server. Show stores the legend, redraws everything and
 * subscribes to item changes, and Hide removes that subscription, so the two are meant to be
 * called in pairs. Tapping a potion slot runs OnAddPotion and tapping a staged slot runs
 * OnRemovePotion. Both then call UpdateExpWidgets, which reads the total from GetGain.
 * OnAddExpPressed posts the staged counts, and the reply resets the UI.
 */
using DB;
using System.Collections;
using UI;
using UnityEngine;

public class LegendExpDialog : MonoBehaviour
{
    public LegendExpWindow m_ExpWindow;
    public LegendExpUseSlot[] m_UseSlots;
    public LegendExpSlot[] m_Slots;
    public UIButton m_AddExpButton;

    /// <summary>
    /// Set only by Show; every other method reads it, so Show must run before any slot callback or
    /// button press.
    /// </summary>
    private LegendData m_LegendData;

    public void Show(LegendData legendData)
    {
        gameObject.SetActive(true);

        m_LegendData = legendData;

        ResetUI();
        // Hide removes this handler; without that, the dialog would keep rebuilding its slots
        // after it is closed.
        DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
    }

    /// <summary>
    /// The changed id is ignored, and every potion slot is rebuilt so that its owned count matches
    /// the bag again; staged use slots are left as they are.
    /// </summary>
    private void OnItemDataChanged(long id)
    {
        for (int i = 0; i < m_Slots.Length; i++)
        {
            LegendExpSlot slot = m_Slots[i];
            slot.SetData(ConfigManager.inst.DB_Items.GetItem(LegendPotion.ITEMS[i]), OnAddPotion);
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
    }

    void ResetUI()
    {
        m_ExpWindow.SetData(m_LegendData);

        // Slot i always shows potion LegendPotion.ITEMS[i], so m_Slots must not be longer than
        // ITEMS.
        for (int i = 0; i < m_Slots.Length; i++)
        {
            LegendExpSlot slot = m_Slots[i];
            slot.SetData(ConfigManager.inst.DB_Items.GetItem(LegendPotion.ITEMS[i]), OnAddPotion);
        }

        // Empties every staged slot with a count of 0, which discards any earlier selection.
        for (int i = 0; i < m_UseSlots.Length; i++)
        {
            LegendExpUseSlot slot = m_UseSlots[i];
            slot.SetData(null, 0, OnRemovePotion);
        }

        // Stays off until UpdateExpWidgets sees a positive gain.
        m_AddExpButton.isEnabled = false;
    }

    private void OnAddPotion(ItemStaticInfo itemInfo)
    {
        long gain = GetGain();
        // Room left before the cap, e.g. max 10000 and Xp 9500 give 500; once the staged gain
        // reaches 500, taps are ignored. The check uses the gain before this potion is added, so
        // the last potion can take the total past the cap.
        int canAdd = ConfigManager.inst.DB_LegendPoint.GetLegenMaxPoint() - (int)m_LegendData.Xp;
        if (canAdd <= gain)
        {
            return;
        }

        long itemCount = ItemBag.Instance.GetItemCount(itemInfo.internalId);

        if (itemCount > 0)
        {
            bool found = false;
            for (int i = 0; i < m_UseSlots.Length; i++)
            {
                LegendExpUseSlot slot = m_UseSlots[i];
                ItemStaticInfo slotItemInfo = slot.GetItemStaticInfo();
                if (slotItemInfo != null && slotItemInfo.internalId == itemInfo.internalId)
                {
                    long useCount = slot.GetUseCount();
                    // Staging stops at the owned count; a tap at the limit changes nothing but the
                    // display.
                    if (useCount < itemCount)
                    {
                        ++useCount;
                        slot.SetUseCount(useCount);
                    }
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                //insert a new item
                for (int i = 0; i < m_UseSlots.Length; i++)
                {
                    LegendExpUseSlot slot = m_UseSlots[i];
                    ItemStaticInfo slotItemInfo = slot.GetItemStaticInfo();
                    if (slotItemInfo == null)
                    {
                        slot.SetData(itemInfo, 1, OnRemovePotion);
                        break;
                    }
                }
            }

            UpdateExpWidgets();
        }
        else
        {
            // With none owned, a purchase popup opens for the shop entry keyed "shop" plus the
            // item ID.
            ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopData("shop" + itemInfo.ID);
            StoreBuyAndUseDialog.StoreBuyAndUseDialogParamer paramer = new StoreBuyAndUseDialog.StoreBuyAndUseDialogParamer();
            paramer.shopStaticInfo = info;
            UIManager.inst.OpenPopup("GetMoreItems2", paramer);
        }
    }

    /// <summary>
    /// Sums each staged potion's Value times its count, e.g. 100 x 3 plus 500 x 1 gives 800; empty
    /// slots add nothing.
    /// </summary>
    private long GetGain()
    {
        long gain = 0;

        for (int i = 0; i < m_UseSlots.Length; i++)
        {
            LegendExpUseSlot slot = m_UseSlots[i];
            ItemStaticInfo info = slot.GetItemStaticInfo();
            long useCount = slot.GetUseCount();

            if (info != null)
            {
                gain += (int)info.Value * useCount;
            }
        }

        return gain;
    }

    private void UpdateExpWidgets()
    {
        long nextLevelXp;
        int curLevel = ConfigManager.inst.DB_LegendPoint.GetLegendLevelByXP(m_LegendData.Xp, out nextLevelXp);
        long gain = GetGain();

        m_ExpWindow.SetExpText((int)m_LegendData.Xp, nextLevelXp, gain);
        // Adding is allowed only when the legend is below max level and at least one potion is
        // staged.
        m_AddExpButton.isEnabled = (curLevel != ConfigManager.inst.DB_LegendPoint.GetLegendMaxLevel()) && gain > 0;
    }

    private void OnRemovePotion(ItemStaticInfo itemInfo)
    {
        // Tapping an empty staged slot passes null, which is ignored.
        if (itemInfo != null)
        {
            for (int i = 0; i < m_UseSlots.Length; i++)
            {
                LegendExpUseSlot slot = m_UseSlots[i];
                ItemStaticInfo slotItemInfo = slot.GetItemStaticInfo();
                // Filled slots always come before empty ones, so the pressed item is matched
                // before a null slot is read.
                if (slotItemInfo.internalId == itemInfo.internalId)
                {
                    long useCount = slot.GetUseCount();
                    --useCount;
                    // At zero, each later slot shifts left by one and the last is cleared, e.g. [A
                    // x2, B x1, C x4] minus B gives [A x2, C x4, empty].
                    if (useCount <= 0)
                    {
                        int maxIndex = m_UseSlots.Length - 1;
                        for (int j = i; j < maxIndex; j++)
                        {
                            LegendExpUseSlot nextSlot = m_UseSlots[j + 1];
                            ItemStaticInfo nextSlotItemInfo = nextSlot.GetItemStaticInfo();
                            long nextSlotUseCount = nextSlot.GetUseCount();
                            m_UseSlots[j].SetData(nextSlotItemInfo, nextSlotUseCount, OnRemovePotion);
                        }
                        m_UseSlots[maxIndex].SetData(null, 0, OnRemovePotion);
                    }
                    else
                    {
                        slot.SetUseCount(useCount);
                    }
                    break;
                }
            }

            UpdateExpWidgets();
        }
    }

    public void OnAddExpPressed()
    {
        Hashtable postData = new Hashtable();
        postData[("uid")] = PlayerData.inst.uid;
        postData[("legend_id")] = m_LegendData.LegendID;

        Hashtable items = new Hashtable();
        postData[("items")] = items;

        for (int i = 0; i < m_UseSlots.Length; i++)
        {
            LegendExpUseSlot slot = m_UseSlots[i];
            ItemStaticInfo info = slot.GetItemStaticInfo();
            long useCount = slot.GetUseCount();

            if (info != null)
            {
                // Maps each staged item's internal id, as a string, to the number to use.
                items[info.internalId.ToString()] = useCount;
            }
        }

        MessageHub.inst.GetPortByAction("Item:useMultiConsumableItem").SendRequest(postData, (bool ret, object data) =>
        {
            // Runs whatever the success flag is: staging is cleared and the success toast is
            // shown.
            ResetUI();
            UIManager.inst.toast.Show(Utils.XLAT("toast_xp_elixir_added_success"), null, 3f, false);
        }, true);
    }
}
