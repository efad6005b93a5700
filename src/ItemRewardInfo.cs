/*
 * Fills one item reward slot from a Data record: name, icon, count and quality styling. It keeps
 * the item id for the tip shown on press or click. The icon texture built in SeedData is released
 * when the object is destroyed.
 */
using UnityEngine;

public class ItemRewardInfo : MonoBehaviour
{
    public class Data
    {
        public string name;
        public string icon;
        public float count;
        public int quality;
        public long itemId;
    }

    public UILabel name;
    public UITexture icon;
    public UILabel enhance;
    public UITexture background;
    public Transform border;

    private long _itemId;

	public void SeedData(Data d)
    {
        _itemId = d.itemId;
        if(null != name && d.name !=null)
        {
            name.text = d.name;
        }
	    if(null !=enhance)
        {
            enhance.text = "x" + d.count;
        }
        if(d.count == 0)
        {
            enhance.gameObject.SetActive(false);
        }
        if(d.icon != null)
        {
            BuilderFactory.Instance.Build(icon, d.icon, null);
        }
	    // Quality drives both the background and the name label style.
	    Utils.SetItemNormalBackground(background,d.quality);
        Utils.SetItemNormalName(name, d.quality);
	}

    /// <summary>
    /// Press starts a delayed tip anchored at border, release stops it, and a click shows it at
    /// once.
    /// </summary>
    public void OnItemPress()
    {
        Utils.DelayShowTip(_itemId, border);
    }

    public void OnItemRelease()
    {
        Utils.StopShowItemTip();
    }

    public void OnItemClick()
    {
        Utils.ShowItemTip(_itemId, border);
    }

    public void OnDestroy()
    {
        BuilderFactory.Instance.Release(icon);
    }
}
