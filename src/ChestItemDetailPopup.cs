/*
 * Shows what an opened chest gave. OnOpen stores the server result and the chest's item id from
 * Parameter, then UpdateUI turns the result Hashtable into ConsumableItemData entries, with keys
 * as item ids and values as quantities. It sorts them by configured Priority and builds one icon
 * per entry showing name and quantity. OnClose disposes the icons, drops the result and passes the
 * chest's item id to ItemBag.ExecuteExtraJob.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UI;

public class ChestItemDetailPopup : Popup
{
    public IconGroup group;
    public UILabel title;
    /// <summary>
    /// Raw server payload, expected to be a Hashtable; anything else produces an empty list.
    /// </summary>
    private object result;

    /// <summary>
    /// Kept so OnClose can pass the chest's id to ExecuteExtraJob after the popup is gone.
    /// </summary>
    private long _itemId = 0;
    public UIScrollView scroll;

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public override void OnOpen(UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        Parameter param = orgParam as Parameter;
        _itemId = param.itemId;
        result = param.result;
        UpdateUI();
    }

    private void UpdateUI()
    {
        List<DB.ConsumableItemData> items = new List<DB.ConsumableItemData>();
        title.text = ScriptLocalization.Get("id_open_chest_title", true);

        Hashtable ht = result as Hashtable;
        if (ht != null && ht.Count > 0)
        {
            var e = ht.Keys.GetEnumerator();
            while (e.MoveNext())
            {
                string itemid = e.Current.ToString();
                long id = 0;
                // Keys that don't parse as a long are skipped. A value that doesn't parse leaves
                // quantity 0. For example, {"1001": 3} gives internalId 1001 and quantity 3.
                if (long.TryParse(itemid, out id))
                {
                    DB.ConsumableItemData itemdata = new DB.ConsumableItemData();
                    itemdata.internalId = id;
                    long quanriy = 0;
                    object valueobj = ht[e.Current];
                    long.TryParse(valueobj.ToString(), out quanriy);
                    itemdata.quantity = quanriy;
                    items.Add(itemdata);
                }
            }
        }

        // Ascending Priority, so priority 5 comes before 10. List.Sort is not stable, so entries
        // with equal priority may appear in any order.
        items.Sort(CompareShopItem);
        List<IconData> list = new List<IconData>();
        for (int i = 0; i < items.Count; i++)
        {
            long id = items[i].internalId;
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(id);
            IconData iconData = new IconData();
            iconData.image = itemInfo.ImagePath;
            iconData.contents = new string[2];
            iconData.contents[0] = itemInfo.LocName;
            iconData.contents[1] = items[i].quantity.ToString();
            list.Add(iconData);
        }
        group.CreateIcon(list);
        // Called after the icons are created so the view starts from the first icon rather than an
        // old offset.
        scroll.ResetPosition();
    }

    private int CompareShopItem(DB.ConsumableItemData a, DB.ConsumableItemData b)
    {
        ItemStaticInfo iteminfoA = ConfigManager.inst.DB_Items.GetItem(a.internalId);
        ItemStaticInfo iteminfoB = ConfigManager.inst.DB_Items.GetItem(b.internalId);
        return iteminfoA.Priority.CompareTo(iteminfoB.Priority);
    }

    public override void OnClose(UIParameter orgParam)
    {
        base.OnClose(orgParam);
        group.Dispose();
        result = null;

        // Runs on close, after the icons are disposed and the result is cleared.
        ItemBag.Instance.ExecuteExtraJob(_itemId);
    }

    public class Parameter : Popup.PopupParameter
    {
        public object result;
        public long itemId;
    }
}
