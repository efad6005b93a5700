/*
 * Tab toggle for one store category. It shows the category's localized name on both the normal and
 * the selected label, and calls back with itself when it becomes selected.
 */
using UnityEngine;

public class DungeonStoreCategoryToggle : MonoBehaviour
{
    public UIToggle _toggle;
    public UILabel _titleBase;
    public UILabel _titleSelected;

    private System.Action<DungeonStoreCategoryToggle> _callback;
    private ShopCommonCategory _category;

    public ShopCommonCategory ShopCategory { get { return _category; } }

    public void SetData(ShopCommonCategory category, System.Action<DungeonStoreCategoryToggle> callback)
    {
        _callback = callback;
        _category = category;
        
        // A null category stands for the tab that lists all items and gets the generic all-items
        // title.
        if(_category == null)
        {
            _titleBase.text = Utils.XLAT("item_uppercase_all_title");
            _titleSelected.text = Utils.XLAT("item_uppercase_all_title");
        }
        else
        {
            _titleBase.text = category.LocName;
            _titleSelected.text = category.LocName;
        }

    }

    public void OnToggleChanged()
    {
        // Only selection calls back, so a tab losing its selection does not report anything.
        if(Selected)
        {
            if(_callback != null)
            {
                _callback(this);
            }
        }
    }

    public bool Selected { get { return _toggle.value; } set { _toggle.Set(value); } }
}
