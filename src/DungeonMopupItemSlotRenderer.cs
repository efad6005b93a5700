/*
 * Shows one reward item as a toggleable slot with its icon, count and total weight. SetData stores
 * the item, the count and a callback, then redraws; the slot passes itself to the callback when
 * its toggle turns on.
 */
using UnityEngine;

public class DungeonMopupItemSlotRenderer : MonoBehaviour
{
    public UIToggle _toggle;
    public UITexture _icon;
    public UILabel _quantity;
    public UILabel _weight;

    private System.Action<DungeonMopupItemSlotRenderer> _callback;

    private ItemStaticInfo _itemInfo;
    private int _itemCount;

    public ItemStaticInfo ItemInfo { get { return _itemInfo; } }
    public int ItemCount { get { return _itemCount; } }
    /// <summary>
    /// Unit dungeon weight times count; e.g. 3 items of weight 5 give 15. The _weight label shows
    /// the same product.
    /// </summary>
    public int Weight { get { return _itemInfo.DungeonWeight * _itemCount; } }

    public void SetData(long itemId, int count, System.Action<DungeonMopupItemSlotRenderer> callback)
    {
        _callback = callback;
        _itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        _itemCount = count;
        UpdateUI();
    }
    
    void UpdateUI()
    {
        BuilderFactory.Instance.HandyBuild(_icon, _itemInfo.ImagePath, null, true);
        _quantity.text = _itemCount.ToString();
        _weight.text = (_itemCount * ItemInfo.DungeonWeight).ToString();
    }

    public void OnToggleChanged()
    {
        // Only a switch to on calls back; a toggle turning off does not report anything.
        if(_toggle.value)
        {
            if(_callback != null)
            {
                _callback(this);
            }
        }
    }

    public bool Selected { get { return _toggle.value; } set { _toggle.Set(value); } }
}
