/*
 * One item tile. SetData fills the tile from the item table, marking the level requirement, the
 * new marker and the cooldown, and UpdateLeftCdTime refreshes the cooldown when its group asks. A
 * click toggles Selected, clears the new mark, then reports the id through OnSelectedItemDelegate
 * so the owning group can update the rest.
 */
using UnityEngine;
using UI;
using DB;

public class ItemRenderer : Icon
{
    public UISprite selectedImage;
    private bool _selected = false;

    public System.Action<long> OnSelectedItemDelegate;

    public GameObject newTip;

    //新的剩余cd信息面板
    public GameObject rootCdTime;
    public UILabel labelCdTime;

    /// <summary>
    /// Seconds of cooldown left; set from the item's RemainTime in SetData and from the bag in each
    /// UpdateLeftCdTime.
    /// </summary>
    protected long leftCdTime;

    public UITexture background;

    public override void Dispose()
    {
        base.Dispose();
        OnSelectedItemDelegate = null;
    }

    public override void SetData(string[] contents, string path, bool useWidgetSetting = true)
    {
        base.SetData(contents, path, useWidgetSetting);

        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(ItemID);
        if (labels.Length > 1)
        {
            // The second label stays visible only while the stronghold level is below RequireLev:
            // level 5 with RequireLev 8 shows it.
            long cityLevel = CityManager.inst.mStronghold.mLevel;
            if (cityLevel >= item.RequireLev)
            {
                NGUITools.SetActive(labels[1].gameObject, false);
            }
            else
            {
                NGUITools.SetActive(labels[1].gameObject, true);
            }
        }
        Utils.SetItemBackground(background, ItemID);
        NGUITools.SetActive(this.newTip, ItemBag.Instance.IsNewItem(ItemID));

        leftCdTime = item.RemainTime;

        if (rootCdTime != null)
        {
            NGUITools.SetActive(rootCdTime, leftCdTime > 0);
        }

        if (labelCdTime != null)
        {
            // FormatTime's second argument is true only past 86400 seconds, one day.
            this.labelCdTime.text = Utils.FormatTime(leftCdTime, leftCdTime > 86400, false, true);
        }
    }

    /// <summary>
    /// Returns the remaining time so ItemGroupRenderer can enable the use button once it reaches
    /// zero.
    /// </summary>
    public long UpdateLeftCdTime()
    {
        leftCdTime = ItemBag.GetItemLeftCdTime(ItemID);
        if (leftCdTime <= 0)
        {
            NGUITools.SetActive(rootCdTime, false);
        }
        else
        {
            NGUITools.SetActive(rootCdTime, true);
            this.labelCdTime.text = Utils.FormatTime(leftCdTime, leftCdTime > 86400, false, true);
        }

        return leftCdTime;
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ItemRenderer"/> is selected.
    /// </summary>
    public bool Selected
    {
        get
        {
            return _selected;
        }
        set
        {
            // The checkmark sprite is touched only when the value actually changes.
            if (_selected != value)
            {
                _selected = value;
                NGUITools.SetActive(selectedImage.gameObject, _selected);
            }
        }
    }

    /// <summary>
    /// Gets the item to equip.
    /// </summary>
    public long ItemID
    {
        get
        {
            IconData item = data as IconData;
            // Gives 0 when the data is not IconData; otherwise Data holds the item id set by
            // ItemGroupRenderer.GetIconData.
            long value = 0;
            if (item != null)
            {
                value = (long)item.Data;
            }
            return value;
        }
    }

    public void OnItemClickHandler()
    {
        // The toggle comes before the delegate, so the group sees the new state when it runs.
        Selected = !Selected;
        NGUITools.SetActive(newTip, false);
        ItemBag.Instance.RemoveNew(ItemID);
        if (OnSelectedItemDelegate != null)
            OnSelectedItemDelegate(ItemID);
    }
}
