/*
 * Lists every dragon shadow item from the item config as pooled rows, each offering Buy or Use.
 * OnShow sets up the pool on the grid and subscribes to inventory changes, and OnHide
 * unsubscribes. UpdateUI releases all current rows and builds a new one per item. Buy opens the
 * purchase popup and sets isBuying; after that, an inventory change for a dragon shadow item
 * rebuilds the list and shows a "purchased" toast. Use spends one item and, once the server
 * replies, goes back to the previous dialog.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class DragonPhantomListDlg : UI.Dialog
{
    [Serializable]
    private class Panel
    {
        public DragonPhantomItem ItemTemplate;
        public UIScrollView ScrollViewItemList;
        public UIGrid GridItemList;
    }

    /// <summary>
    /// True after Buy was pressed and false after Use, so only purchases cause a refresh and toast.
    /// </summary>
    private bool isBuying = false;
    [SerializeField]
    private Panel panel;

    private GameObjectPool poolItem = new GameObjectPool();
    private List<DragonPhantomItem> itemList = new List<DragonPhantomItem>();

    private static Action<bool, object> cbl;
    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        poolItem.Initialize(panel.ItemTemplate.gameObject, panel.GridItemList.gameObject);

        DB.DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;
        UpdateUI();
    }
    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);

        DB.DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;
    }
    public void UpdateUI()
    {
        List<ItemStaticInfo> itemStaticInfoList = ConfigManager.inst.DB_Items.GetItemListByType(ItemBag.ItemType.dragon_shadow);

        // All rows go back to the pool first, so repeated refreshes reuse objects.
        for (int i = 0; i < itemList.Count; i++)
        {
            poolItem.Release(itemList[i].gameObject);
        }
        itemList.Clear();

        for (int i = 0; i < itemStaticInfoList.Count; i++)
        {
            ItemStaticInfo itemInfo = itemStaticInfoList[i];

            DragonPhantomItem dragonPhantomItem = poolItem.AddChild(panel.GridItemList.gameObject).GetComponent<DragonPhantomItem>();

            // Pooled rows are reset to the grid origin at unit scale before the grid lays them
            // out.
            dragonPhantomItem.transform.localPosition = Vector3.zero;
            dragonPhantomItem.transform.localScale = Vector3.one;

            dragonPhantomItem.SetData(itemInfo);

            dragonPhantomItem.CallbackBuy = OnBuy;
            dragonPhantomItem.CallbackUse = OnUse;

            itemList.Add(dragonPhantomItem);
        }

        // The template lives under the grid, so it is hidden to keep it out of the list and the
        // layout.
        panel.ItemTemplate.gameObject.SetActive(false);
        panel.GridItemList.Reposition();
    }

    private void OnItemDataChanged(long internalID)
    {
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(internalID);
        // Changes to other item types, or any change while no purchase is pending, leave the list
        // as it is.
        if (isBuying && info.Type == ItemBag.ItemType.dragon_shadow)
        {
            UpdateUI();
            UI.UIManager.inst.toast.Show(Utils.XLAT("id_purchased"), null, 3f, false);
        }
    }

    private void OnBuy(ItemStaticInfo itemInfo)
    {
        isBuying = true;
        DragonPhantomUsePopup.Parameter param = new DragonPhantomUsePopup.Parameter();
        param.itemInfo = itemInfo;
        UIManager.inst.OpenPopup("Dragon/DragonPhantomUsePopup", param);
    }
    private void OnUse(ItemStaticInfo itemInfo)
    {
        isBuying = false;
        // Uses exactly one of the item; the callback runs whether or not the use succeeded.
        ItemBag.Instance.UseItem(itemInfo.internalId, 1, null, delegate (bool ret, object data)
        {
            UIManager.inst.BackToPreDlg();
        });
    }
}
