/*
 * A reward entry widget that shows an item's icon, quality frame and count from its config entry.
 * It tracks a selected flag that the checkbox mirrors. Item taps are forwarded only while
 * unselected, and checkbox taps only while selected, so the owner toggles selection through the
 * two callbacks.
 */
using System;
using UnityEngine;

using UI;
using bag;
using I2.Loc;
using Table;

public class RewardItemRender : MonoBehaviour
{
    public UITexture icon;
    public UITexture itemFrame;
    public UILabel itemCount;
    public GameObject checkbox;

    int count;
    long itemId;
    long mainId;

    RewardItemData data;
    public RewardItemData Data
    {
        get
        {
            return data;
        }
    }

    bool isSelected;
    /// <summary>
    /// The setter keeps the checkbox visibility in step with isSelected; nothing in this class
    /// changes it on its own.
    /// </summary>
    public bool Select
    {
        get
        {
            return isSelected;
        }
        set
        {
            isSelected = value;
            if (value)
            {
                checkbox.SetActive(true);
            }
            else
            {
                checkbox.SetActive(false);
            }
        }
    }

    public System.Action<RewardItemRender> OnItemClickedHandler;
    public System.Action<RewardItemRender> OnCheckBoxClickedHandler;

    /// <summary>
    /// A null input is ignored, so the render keeps showing its previous item.
    /// </summary>
    public void FeedData(RewardItemData data)
    {
        if (data == null)
        {
            return;
        }
        this.data = data;

        count = data.count;
        itemId = data.itemId;
        mainId = data.mainId;

        UpdateUI();
    }

    void UpdateUI()
    {
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
        // For an unknown item id, the label, icon and frame stay unchanged, even though the count,
        // itemId and mainId fields were already overwritten.
        if (info == null)
        {
            return;
        }

        itemCount.text = count.ToString();
        BuilderFactory.Instance.HandyBuild(icon, info.ImagePath, null);
        Utils.SetItemBackground(itemFrame, itemId);
    }

    public void OnItemClicked()
    {
        if (OnItemClickedHandler != null && !isSelected)
        {
            OnItemClickedHandler(this);
        }
    }

    public void OnCheckBoxClicked()
    {
        if (OnCheckBoxClickedHandler != null && isSelected)
        {
            OnCheckBoxClickedHandler(this);
        }
    }

    /// <summary>
    /// Anchors the item tooltip to the frame's transform.
    /// </summary>
    public void OnInfoBtnClicked()
    {
        Utils.ShowItemTip(itemId, itemFrame.transform);
    }
}
