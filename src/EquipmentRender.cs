/*
 * Equipment cell used in lists. It draws the icon and the quality background. If the player's
 * inventory holds the item, it shows an equipped marker and, where a freeze label exists, the
 * remaining freeze time, visible only while the item is frozen. Clicks go to OnSelectedHandler,
 * and press and release drive the item tooltip, which also gets the inventory item id.
 */
using DB;
using System;
using UI;
using UnityEngine;


public class EquipmentRender : EquipmentComponent
{
    public Action<EquipmentRender> OnSelectedHandler;
    public GameObject equiped;
    public UILabel freezeTime;//剩余冻结时间

    public override void Init()
    {
        componentData = data as EquipmentComponentData;

        BuilderFactory.Instance.Build(icon, componentData.itemInfo.ImagePath, null);
        BuilderFactory.Instance.Build(background,componentData.equipmentInfo.QualityImagePath, null);
        var inventory = DBManager.inst.GetInventory(componentData.bagType);
        InventoryItemData item = inventory.GetMyItemByItemID(componentData.itemId);
        // With no inventory record, the equipped and freeze markers keep whatever state they had
        // before.
        if (item != null)
        {
            NGUITools.SetActive(this.equiped, item.isEquipped);
            //装备是否被冻结
            if(freezeTime != null)
            {
                freezeTime.text = item.FreezeTime;
                NGUITools.SetActive(freezeTime.gameObject, item.IsFreeze);
            }
        }
    }
        
    public override void Dispose()
    {
        BuilderFactory.Instance.Release(icon);
        BuilderFactory.Instance.Release(background);
    }

    public void OnPressItem()
    {
        Utils.DelayShowTip(componentData.itemInfo.internalId, transform,componentData.itemId);
    }

    public void OnReleaseItem()
    {
        Utils.StopShowItemTip();
    }

    public void OnClick()
    {
        if (OnSelectedHandler != null)
            OnSelectedHandler(this);
    }
}
