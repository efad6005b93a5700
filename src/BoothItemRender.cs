/*
 * A booth slot widget with two looks: empty, which shows only the add sprite, and occupied, which
 * shows the delete sprite, icon, frame and count. FeedData picks the look according to whether it
 * receives data. Taps go to whichever of the two callbacks the owner assigned. The icon and frame
 * come from the item config entry found by item id.
 */
using System;

using UnityEngine;

using UI;
using bag;
using I2.Loc;
using Table;

public class BoothItemRender : MonoBehaviour
{
    public UISprite add;
    public UISprite delete;
    public UITexture icon;
    public UITexture frame;
    public GameObject rewardCount;
    public UILabel count;

    public Action<BoothItemRender> OnBoothItemClickedHandler;
    public Action<BoothItemRender> OnEmptyBoothItemClickedHandler;

    long itemId;

    BoothItemData data;
    public BoothItemData Data
    {
        get
        {
            return data;
        }
    }

    bool isOccupied;
    public bool IsOccupied
    {
        get
        {
            return isOccupied;
        }
    }

    /// <summary>
    /// A null argument only clears isOccupied and switches the visuals. The data, itemId and count
    /// text keep their earlier values, so Data has meaning only while IsOccupied is true.
    /// </summary>
    public void FeedData(BoothItemData data)
    {
        if (data == null)
        {
            isOccupied = false;
            add.gameObject.SetActive(true);
            delete.gameObject.SetActive(false);
            icon.gameObject.SetActive(false);
            this.frame.gameObject.SetActive(false);
            rewardCount.gameObject.SetActive(false);
        }
        else
        {
            this.data = data;

            itemId = data.itemId;
            isOccupied = true;
            count.text = data.itemCount.ToString();
            // UpdateIcon reads the itemId field, so it has to run after itemId is assigned above.
            UpdateIcon();

            add.gameObject.SetActive(false);
            delete.gameObject.SetActive(true);
            icon.gameObject.SetActive(true);
            this.frame.gameObject.SetActive(true);
            rewardCount.gameObject.SetActive(true);
        }
    }

    void UpdateIcon()
    {
        // If the id has no config entry, the icon and frame keep whatever they showed before.
        var itemData = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (itemData != null)
        {
            BuilderFactory.Instance.HandyBuild(icon, itemData.ImagePath, null);
            Utils.SetItemBackground(frame, itemId);
        }
    }

    /// <summary>
    /// Does nothing when no handler is attached; the render passes itself so one handler can serve
    /// many slots.
    /// </summary>
    public void OnItemClicked()
    {
        if (OnBoothItemClickedHandler != null)
        {
            OnBoothItemClickedHandler(this);
        }
    }

    public void OnEmptyItemClicked()
    {
        if (OnEmptyBoothItemClickedHandler != null)
        {
            OnEmptyBoothItemClickedHandler(this);
        }
    }
}
