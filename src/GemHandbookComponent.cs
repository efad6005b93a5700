/*
 * Shows one clickable gem icon in the handbook views. FeedData stores a gem config and draws its
 * background and icon; pressing and releasing show and hide an item tip; a click reports the
 * component to whoever set OnSelectedHandler.
 */
using System;
using UnityEngine;


public class GemHandbookComponent : MonoBehaviour
{
    public UITexture icon;
    public GameObject selected;
    public Action<GemHandbookComponent> OnSelectedHandler;
    public UITexture bacgourd;

    public ConfigEquipmentGemInfo gemConfigInfo;
    long _itemId;
    public void FeedData(ConfigEquipmentGemInfo gemInfo)
    {
        gemConfigInfo = gemInfo;
        UpdateUI();
    }

    public void UpdateUI()
    {
        // Drawing always clears the highlight, and the owning list decides afterwards which item
        // to mark. If the item config is missing, the icon and background stay unchanged, but the
        // id is still kept for the tip.
        Select = false;
        var itemId = gemConfigInfo.itemID;
        _itemId = itemId;
        var itemConfigInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (itemConfigInfo == null)
        {
            return;
        }
        Utils.SetItemBackground(bacgourd, itemId);
        BuilderFactory.Instance.HandyBuild(icon, itemConfigInfo.ImagePath, null, false, true, string.Empty);
    }

    public void OnPressItem()
    {
        Utils.DelayShowTip(_itemId, transform, 0, 0, 0);
    }

    public void OnReleaseItem()
    {
        Utils.StopShowItemTip();
    }

    /// <summary>
    /// This property is write-only: the selection state is simply whether the selected marker
    /// object is active.
    /// </summary>
    public bool Select
    {
        set { NGUITools.SetActive(selected, value); }
    }
    public void OnClick()
    {
        if (OnSelectedHandler != null)
        {
            OnSelectedHandler.Invoke(this);
        }
    }
}
