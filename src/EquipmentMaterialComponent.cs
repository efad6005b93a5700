/*
 * Renders one equipment material cell. From its EquipmentMaterialComponentData it draws the item
 * background and icon, shows how many of that item the bag holds, then clears the selection
 * highlight. Clicks go to OnSelectedHandler, and press and release show and hide the item tooltip.
 */
using System;
using UnityEngine;

public class EquipmentMaterialComponent : ComponentRenderBase
{
    public Action<EquipmentMaterialComponent> OnSelectedHandler;

    public UITexture icon;
    public UILabel amount;
    public UITexture background;
    public GameObject selected;
    public ItemStaticInfo itemInfo;

    public override void Init()
    {
        // The data must be an EquipmentMaterialComponentData holding an item; any other data
        // leaves componentData null and the next line throws.
        var componentData = data as EquipmentMaterialComponentData;
        itemInfo = componentData.itemInfo;
        
        Utils.SetItemBackground(background, itemInfo.internalId);
        BuilderFactory.Instance.Build(icon, componentData.itemInfo.ImagePath, null);
        // The count is looked up by the item's ID, while the background and the tooltip use
        // internalId.
        long batchCount = ItemBag.Instance.GetItemCount(componentData.itemInfo.ID);
        if (amount != null)
        {
            // The amount label is optional; without it the count is fetched but not shown.
            amount.text = batchCount.ToString();
        }
        Select = false;
    }

    public override void Dispose()
    {
        BuilderFactory.Instance.Release(icon);
        BuilderFactory.Instance.Release(background);
    }

    public bool Select
    {
        set
        {
            // The highlight object is optional, so the setter does nothing when it is unassigned.
            if (selected != null)
            {
                selected.SetActive(value);
            }
        }
    }

    public void OnPressItem()
    {
        var component = data as EquipmentMaterialComponentData;
        Utils.DelayShowTip(component.itemInfo.internalId, transform);
    }

    public void OnReleaseItem()
    {
        Utils.StopShowItemTip();
    }

    public void OnClick()
    {
        if (OnSelectedHandler != null)
        {
            OnSelectedHandler(this);
        }
    }
}

public class EquipmentMaterialComponentData : IComponentData
{
    public ItemStaticInfo itemInfo;

    public EquipmentMaterialComponentData(ItemStaticInfo item)
    {
        itemInfo = item;
    }
}
