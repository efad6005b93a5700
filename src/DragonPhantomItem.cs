/*
 * One row in the dragon shadow item list: shows an item's name, description and icon with the
 * owned count, and a Buy or Use button depending on whether the player owns any. Clicks are routed
 * to the CallbackBuy and CallbackUse delegates that the owning list sets, each given this row's
 * item. Dispose removes the click handlers.
 */
using System;
using UnityEngine;
using DB;

public class DragonPhantomItem : MonoBehaviour
{
    public Action<ItemStaticInfo> CallbackBuy;
    public Action<ItemStaticInfo> CallbackUse;

    public ItemIconRenderer IconItem;
    public UILabel LabelName;
    public UILabel LabelDesc;
    public UIButton ButtonBuy;
    public UIButton ButtonUse;

    private ItemStaticInfo itemInfo;

    public void SetData(ItemStaticInfo itemInfo)
    {
        this.itemInfo = itemInfo;

        LabelName.text = itemInfo.LocName;
        LabelDesc.text = itemInfo.LocDescription;

        ConsumableItemData itemData = DBManager.inst.DB_Item.Get(itemInfo.internalId);
        // A missing inventory record counts as 0 owned.
        int itemCount = itemData != null ? (int)itemData.quantity : 0;

        IconItem.SetData(itemInfo.internalId, string.Empty, false, itemCount);

        // Exactly one button shows: Use when at least one is owned, Buy when none is.
        bool haveShadow = itemCount > 0;
        ButtonBuy.gameObject.SetActive(!haveShadow);
        ButtonUse.gameObject.SetActive(haveShadow);

        // Assigning onClick, not adding to it, replaces any handler left from an earlier SetData
        // on a reused row.
        UIEventListener.Get(ButtonBuy.gameObject).onClick = OnBuy;
        UIEventListener.Get(ButtonUse.gameObject).onClick = OnUse;
    }

    public void Dispose()
    {
        UIEventListener.Get(ButtonBuy.gameObject).onClick = null;
        UIEventListener.Get(ButtonUse.gameObject).onClick = null;
    }

    private void OnBuy(GameObject go)
    {
        // Passes the stored item, so the owner sees which row was clicked.
        CallbackBuy.Invoke(itemInfo);
    }

    private void OnUse(GameObject go)
    {
        CallbackUse.Invoke(itemInfo);
    }
}
