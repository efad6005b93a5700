/*
 * Renders one scroll-chip cell: the chip item's icon and background, a held/required count, the
 * item name, and a notice marker when enough chips are held to combine. The data object looks up
 * the item config from the chip's item id when it is built, and Init reads both the chip config
 * and that item. Clicks go to OnSelectedHandler, and press and release drive the item tooltip.
 */
using System;
using DB;
using UnityEngine;

public class EquipmentScrollChipComponent : ComponentRenderBase
{
    public Action<EquipmentScrollChipComponent> OnSelectedHandler;

    public UITexture icon;
    public UILabel amount;
    public UITexture background;
    public GameObject selected;
    public UILabel nameLabel;
    public UILabel lvLabel;
    public GameObject noticeTip;
    public GameObject combineUniqueTip;
    public GameObject combineTip;

    public ConfigEquipmentScrollChipInfo chipInfo;

    public EquipmentScrollChipComponetData scrollChipComponentData;

    public override void Init()
    {
        scrollChipComponentData = data as EquipmentScrollChipComponetData;
        chipInfo = scrollChipComponentData.equipmentScrollChipInfo;
        
        BuilderFactory.Instance.Build(icon, scrollChipComponentData.ItemInfo.ImagePath, null);
        Utils.SetItemBackground(background, scrollChipComponentData.ItemInfo.internalId);

        // This count is looked up by the item's ID and feeds the notice marker. The count label
        // below is looked up by internalId instead.
        long count = ItemBag.Instance.GetItemCount(scrollChipComponentData.ItemInfo.ID);
        if (amount != null)
        {
            int reqCount = chipInfo.combineReqValue;
            long countitem = ItemBag.Instance.GetItemCount(scrollChipComponentData.ItemInfo.internalId);
            // NGUI color tags: red when short, white otherwise. E.g. 3 held of 10 required shows
            // "[FF0000]3[-]/10", with only the held number colored.
            string str = reqCount > countitem ? "[FF0000]" : "[FFFFFF]";
            string conStr = str + countitem + "[-]/" + reqCount;

            amount.text = conStr;
        }
        if (nameLabel != null)
        {
            Utils.SetItemName(nameLabel, scrollChipComponentData.ItemInfo.internalId);
        }
        if (lvLabel != null)
        {
        }
        Select = false;

        if (this.noticeTip != null)
        {
            // Shown once the held count reaches the requirement, e.g. 10 of 10 shows it and 9 of
            // 10 does not.
            this.noticeTip.SetActive(count >= chipInfo.combineReqValue);
        }
        
        // Both combine markers are always hidden here. Unlike the optional labels they are not
        // null-checked, so the prefab must assign them.
        combineUniqueTip.SetActive(false);
        combineTip.SetActive(false);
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
            if (selected != null)
                selected.SetActive(value);
        }
    }

    public void OnClick()
    {
        if (OnSelectedHandler != null)
            OnSelectedHandler(this);
    }

    public void OnPressItem()
    {
        Utils.DelayShowTip(scrollChipComponentData.ItemInfo.internalId, transform);
    }

    public void OnReleaseItem()
    {
        Utils.StopShowItemTip();
    }
}

public class EquipmentScrollChipComponetData : IComponentData
{
    public ConfigEquipmentScrollChipInfo equipmentScrollChipInfo;
    public ItemStaticInfo ItemInfo;
    public BagType bagType;

    /// <summary>
    /// bagType defaults to DragonKnight when the caller passes none. The item lookup happens here,
    /// so ItemInfo is fixed when the data is constructed.
    /// </summary>
    public EquipmentScrollChipComponetData(ConfigEquipmentScrollChipInfo equipmentScrollChipInfo, BagType bagType = BagType.DragonKnight)
    {
        this.equipmentScrollChipInfo = equipmentScrollChipInfo;
        this.ItemInfo = ConfigManager.inst.DB_Items.GetItem(equipmentScrollChipInfo.itemID);
        this.bagType = bagType;
    }
}
