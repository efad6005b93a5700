/*
 * Renders one gem cell in a list. From the wrapped gem data it resolves the gem config and that
 * config's item, then draws the background, the icon, a "+level" label and either the stack count
 * or an embedded marker. Clicks are forwarded to OnSelectedHandler, and press and release show and
 * hide the tooltip for the resolved item id.
 */
using System;
using DB;
using UnityEngine;

public class EquipmentGemComponent : ComponentRenderBase
{
    public Action<EquipmentGemComponent> OnSelectedHandler;
    public UITexture icon;
    public UILabel level;
    public UILabel amount;
    public GameObject selected;
    public GemDataWrapper gemDataWrapper = null;
    private long _itemId = 0;
    public UITexture bacgourd;
    public override void Init()
    {
        // The highlight is cleared before any early return, so a reused cell drops its old
        // highlight even when its data can't be resolved.
        Select = false;
        EquipmentGemComponentData componentData = data as EquipmentGemComponentData;
        if (componentData == null)
        {
            return;
        }
        gemDataWrapper = componentData.dataWrapper;
        if (gemDataWrapper == null) { return; }
        long equipmentGemInfoID = gemDataWrapper.GemData.ConfigId;
        ConfigEquipmentGemInfo gemInfo = ConfigManager.inst.DB_EquipmentGem.GetData(equipmentGemInfoID);
        if (gemInfo == null)
            return;
        var itemId = gemInfo.itemID;
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        // Stored before the item lookup is checked, so the tooltip still gets the config's item id
        // when the item entry is missing. On the earlier returns the field keeps its previous
        // value.
        _itemId = itemId;
        if (itemInfo == null)
            return;

        Utils.SetItemBackground(bacgourd, itemId);
        BuilderFactory.Instance.Build(icon, itemInfo.ImagePath, null);
        
        // E.g. a gem config level of 3 shows as "+3".
        level.text = string.Format("+{0}", gemInfo.level);

        if (gemDataWrapper.GemData.Inlaid)
        {
            amount.text = Utils.XLAT("id_embedded");
        }
        else
        {
            amount.text = gemDataWrapper.GemCount.ToString();
        }
    }

    public void OnPressItem()
    {
        Utils.DelayShowTip(_itemId, transform);
    }


    public void OnReleaseItem()
    {
        Utils.StopShowItemTip();
    }

    public override void Dispose()
    {
        BuilderFactory.Instance.Release(icon);
    }

    /// <summary>
    /// Write-only: it only toggles the highlight object, so no selection state is kept in this
    /// component.
    /// </summary>
    public bool Select
    {
        set
        {
            NGUITools.SetActive(selected, value);
        }
    }

    public void OnClick()
    {
        if (OnSelectedHandler != null)
        {
            OnSelectedHandler(this);
        }
    }
}


public class EquipmentGemComponentData : IComponentData
{
    public GemDataWrapper dataWrapper;

    public EquipmentGemComponentData(GemDataWrapper dataWrapper)
    {
        this.dataWrapper = dataWrapper;
    }
}
