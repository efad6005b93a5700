/*
 * List cell for one dungeon bag slot, filled from a DungenItemRenderData. Init picks one of three
 * looks: locked, holding an item, or unlocked and empty. Clicking a filled slot flips its
 * selection mark and reports the cell to OnSelectedItemDelegate; Dispose drops that delegate.
 */
using UnityEngine;
using System;
using I2.Loc;

public class DungenItemRender : ComponentRenderBase
{
    public UISprite selectedImage;
    public UITexture itemImage;
    public UILabel amountLabel;
    public GameObject lockedObj;
    public GameObject unlockedObj;
    public Action<DungenItemRender> OnSelectedItemDelegate = null;
    public int index = 0;
    public DungenItemRenderData renderData;
    bool _selected = true;

    public override void Dispose()
    {
        base.Dispose();
        OnSelectedItemDelegate = null;
    }

    public override void Init()
    {
        renderData = data as DungenItemRenderData;
        // A locked slot shows only the locked object and skips the item lookup.
        if (renderData.locked)
        {
            lockedObj.SetActive(true);
            unlockedObj.SetActive(false);
            return;
        }

        lockedObj.SetActive(false);
        unlockedObj.SetActive(true);
        if (renderData.bagInfo != null)
        {
            var item = ConfigManager.inst.DB_Items.GetItem(renderData.bagInfo.itemId);
            BuilderFactory.Instance.HandyBuild(itemImage, item.ImagePath, null, true);
            amountLabel.text = renderData.bagInfo.count.ToString();
            return;
        }

        // An unlocked slot with no bag entry hides both the locked and the unlocked objects.
        unlockedObj.SetActive(false);
    }

    public bool Selected
    {
        get
        {
            return _selected;
        }
        set
        {
            // The selection sprite changes only when the value actually changes.
            if (_selected != value)
            {
                _selected = value;
                NGUITools.SetActive(selectedImage.gameObject, _selected);
            }
        }
    }

    public long ItemID
    {
        get
        {
            DungenItemRenderData data = this.data as DungenItemRenderData;
            // This needs a slot that holds a bag entry; an empty slot has no item id.
            long itemId = data.bagInfo.itemId;
            return itemId;
        }
    }

    public void OnItemClickHandler()
    {
        if (renderData.bagInfo != null && OnSelectedItemDelegate != null)
        {
            Selected = !Selected;
            OnSelectedItemDelegate(this);
        }
    }
}
