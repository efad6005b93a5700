/*
 * Lists the player's equipment scrolls, sorted, and hands them to an EquipmentForgeContent that
 * handles display and selection. Actions on the selected scroll (forging or enhancing, and
 * selling) read content.current. Init subscribes to item database changes and rebuilds on each
 * one. Dispose drops those handlers and disposes the content as well.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;
using UI;

public class ScrollContent : MonoBehaviour
{
    public EquipmentForgeContent content;
    public GameObject empty;
    List<ConfigEquipmentScrollInfo> currentList;
    BagType bagType;
	/// <summary>
	/// Each consumable scroll item is mapped to its scroll config through its internalId, then
	/// sorted. The content is initialised only when there is at least one scroll; otherwise only
	/// the empty marker is shown.
	/// </summary>
	public void Init(BagType bagType)
    {
        this.bagType = bagType;

        var items = ItemBag.Instance.GetConsumableScrollItems(bagType);
        currentList = new List<ConfigEquipmentScrollInfo>();
        for (int i = 0; i < items.Count; ++i)
        {
            var item = items[i];
            var info = ConfigManager.inst.GetEquipmentScroll(bagType).GetDataByItemID(item.internalId);
            currentList.Add(info);
        }

        Sort(currentList);

        empty.SetActive(currentList.Count == 0);
        content.gameObject.SetActive(currentList.Count > 0);

        if (currentList.Count > 0)
        {
            content.Init(this.bagType, currentList);
        }

        // Remove-then-add keeps a single subscription across the repeated Init calls that data
        // changes cause.
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
        DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;

        DBManager.inst.DB_Item.onDataRemoved -= OnItemDataChanged;
        DBManager.inst.DB_Item.onDataRemoved += OnItemDataChanged;
    }

    /// <summary>
    /// Reuses the list built by the last Init and does not read the bag again.
    /// </summary>
    public void ViewScroll(long targetSelectInfoID)
    {
        // Re-inits with the given scroll selected.
        content.Init(bagType, currentList, targetSelectInfoID:targetSelectInfoID);
    }

    void OnItemDataChanged(long itemID)
    {
        Init(bagType);
    }

    public void Dispose()
    {
        DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
        DBManager.inst.DB_Item.onDataRemoved -= OnItemDataChanged;
        content.Dispose();
    }

    /// <summary>
    /// If the player already owns the equipment this scroll makes, opens the enhance dialog on that
    /// item. The dialog name depends on whether the bag is Hero. Otherwise, when equipment is still
    /// uncollected, the current dialog is closed; when none is, the forge dialog opens with this
    /// scroll preselected.
    /// </summary>
    public void OnGogoForgeClick()
    {
        var myInfo = DBManager.inst.GetInventory(bagType).GetMyItemByInternalID(content.current.scrollInfo.equipmenID);
        if(myInfo != null)
        {
            var popupName = bagType == BagType.Hero ? "Equipment/EquipmentEnhanceDlg" : "Equipment/DragonKnightEquipmentEnhanceDialog";
            UIManager.inst.OpenDlg(popupName, new EquipmentEnhanceDlg.Parameter() { bagType = bagType, selectedEquipmentItemID = myInfo.itemId }, true, true, true);
        }
        else
        {
            if (EquipmentManager.Instance.HasUnCollectedEquipment(bagType))
            {
                UIManager.inst.CloseDlg();//目前客户端确认无论是装备强化还是祭坛都没关闭相关窗口，所以去测试后决定这里就关闭吧。
            }
            else
            {
                var popupName = bagType == BagType.Hero ? "Equipment/EquipmentForgeDlg" : "Equipment/DragonKnightEquipmentForgeDialog";
                UIManager.inst.OpenDlg(popupName, new EquipmentForgeDlg.Parameter() { bagType = bagType, currentSelectInfoID = content.current.scrollInfo.internalId }, true, true, true);
            }
        }
    }

    public void OnSellClick()
    {
        var itemInfo = ConfigManager.inst.DB_Items.GetItem(content.current.scrollInfo.itemID);
        var popup = UIManager.inst.OpenPopup("SellScrollPopup", new SellItemBasePopup.Parameter(){bagType = bagType, itemInfo = itemInfo}) as SellScrollPopup;
        popup.UpdateScrollInfo(content.current.scrollInfo);
    }

    /// <summary>
    /// Orders by the equipment's config: type ascending, then quality descending, then heroLevelMin
    /// descending, then tendency ascending. For example, with equal type and quality, a level-20
    /// item comes before a level-10 one. Both configs are looked up again on every comparison.
    /// </summary>
    private void Sort(List<ConfigEquipmentScrollInfo> list)
    {
        list.Sort((x, y) => 
        {
            var xInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(x.equipmenID);
            var yInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(y.equipmenID);
            if(xInfo.type == yInfo.type)
            {
                if(xInfo.quality == yInfo.quality)
                {
                    if(xInfo.heroLevelMin == yInfo.heroLevelMin)
                    {
                        return xInfo.tendency.CompareTo(yInfo.tendency);
                    }
                    else
                    {
                        return yInfo.heroLevelMin.CompareTo(xInfo.heroLevelMin);
                    }
                   
                }
                else
                {
                    return yInfo.quality.CompareTo(xInfo.quality);
                }
            }
            else
            {
                return xInfo.type.CompareTo(yInfo.type);
            }
            
        });
    }
}
