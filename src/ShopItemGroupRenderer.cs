/*
 * Holds one row of shop item renderers, fills them from shop internal ids and keeps at most one of
 * them selected. Selection changes are reported with the selected state and the shop id to
 * OnSelectedHandler. Contains tells the owner whether a shop id is shown here, so other groups can
 * drop their highlight.
 */
using System;
using DB;
using UnityEngine;

public class ShopItemGroupRenderer : MonoBehaviour
{
    public ShopItemRenderer[] renderers;
    public Action<bool, long> OnSelectedHandler;
    public Action<long> OnCustomBuy;
    /// <summary>
    /// Mirrors the selected state of the renderer last clicked and is cleared by HideHightLight.
    /// </summary>
    public bool Selected
    {
        get;
        private set;
    }

    public void HideHightLight()
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].Selected = false;
        }

        Selected = false;
    }

    public void Dispose()
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].Dispose();
        }

        OnSelectedHandler = null;
    }

    public bool Contains(long shopId)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i].Shop_ID == shopId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Renderers for ids above zero are fed, wired and bound to the group's scroll view, and those
    /// from the count of such ids onward are hidden: ids [x] on two renderers shows the first and
    /// hides the second, and no ids hide them all. The object needs a UIDragScrollView, and ids
    /// must not outnumber renderers.
    /// </summary>
    public void SetData(params long[] ids)
    {
        int count = 0;

        UIDragScrollView dsv = gameObject.GetComponent<UIDragScrollView>();
        for (int i = 0; i < ids.Length; i++)
        {
            if (ids[i] > 0)
            {
                count++;

                renderers[i].FeedData(GetIconData(ids[i]));
                renderers[i].Selected = false;
                renderers[i].OnSelectedHandler = OnSelected;
                renderers[i].OnCustomBuy = OnCustomBuy;
                NGUITools.SetActive(renderers[i].gameObject, true);
                renderers[i].SetScrollView(dsv.scrollView);
            }
        }

        if (renderers.Length > count)
        {
            for (int i = count; i < renderers.Length; i++)
            {
                NGUITools.SetActive(renderers[i].gameObject, false);
            }
        }
    }

    /// <summary>
    /// Other renderers are deselected; the group takes the clicked item's state, so clicking it off
    /// clears the group selection too.
    /// </summary>
    void OnSelected(ShopItemRenderer item)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i] != item)
            {
                renderers[i].Selected = false;
            }
        }

        Selected = item.Selected;
        if (OnSelectedHandler != null)
        {
            OnSelectedHandler(item.Selected, item.Shop_ID);
        }
    }

    IconData GetIconData(long shopId)
    {
        ShopStaticInfo data = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopId);
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(data.Item_InternalId);

        IconData iconData = new IconData();

        iconData.image = info.ImagePath;
        // Holds the shop id, unlike the item internal id stored by ShopDlg.GetIconData.
        iconData.Data = shopId;
        iconData.contents = new string[2];
        iconData.contents[0] = info.LocName;
        iconData.contents[1] = info.LocDescription;

        return iconData;
    }
}
