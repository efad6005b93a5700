/*
 * Lists the items that grant one boost type, each as a pooled BoostsListItem offering use or buy.
 * OnOpen takes the BuffUIData from the parameter, and OnShow builds the list from it. When no data
 * was passed, CreateUIData builds a BuffFromItemData from the parameter's category and sub-type,
 * using the first matching boost config entry. Rows come from FindItems in Priority order, and
 * each row is linked to the shop entry named by its boost. OnClose returns every row to the pool,
 * so the next show rebuilds the list from scratch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Logs;
using UI;
using I2.Loc;

public class BoostsItemsDlg : UI.Dialog
{
    // 分类界面的相关数据
    public BoostsListItem itemPrefab;
    
    private BuffUIData _data;
    
    // UI相关
    public UILabel title;
    public UIGrid grid;//容器
    public UIScrollView scrollView;

    public class BoostListDialogParameter : UI.Dialog.DialogParameter
    {
        public BoostCategory Type;
        public BoostType SubType;
        public BuffUIData data;
    }
    
    // 添加面板示例参数、组件
    [NonSerialized] public GameObject itemRoot;

    BoostCategory Type;
    BoostType SubType;
   
    public GameObject emptyGo;

    /// <summary>
    /// Pool of row objects made from itemPrefab under this dialog; rows are taken in
    /// CreateBoostListItem and returned in Clear.
    /// </summary>
    private GameObjectPool pools = new GameObjectPool();
    
    void Awake()
    {
        itemRoot = this.gameObject;
        // The pool is ready from Awake on, before any row is created.
        pools.Initialize(itemPrefab.gameObject, itemRoot);
    }
    
    public void OnBackBtPress()
    {
        // Going back shows every category and keeps the menu's scroll position, since
        // IsResetPosition false skips its reset.
        BoostMenuDlg.BoostMenuDlgParameter param =  new BoostMenuDlg.BoostMenuDlgParameter();
        param.DisplayCategory = BoostCategory.none;
        param.IsResetPosition = false;
        UIManager.inst.BackToPreDlg(param);
    }
    
    public void OnCloseBackBtPress()
    {
        UIManager.inst.CloseDlg();
    }

    BoostListDialogParameter _param1;
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _param1 = orgParam as BoostListDialogParameter;

        // Data may be null here; UpdateUI then builds it from the parameter's Type and SubType.
        _data = _param1.data;
    }
    
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UpdateUI();       
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        
        Clear();      
    }

    private void CreateUIData()
    {
        BuffFromItemData scourdata = new BuffFromItemData();

        scourdata.Category = _param1.Type;
        scourdata.Type = _param1.SubType;
        //根据分类名找对应的数据
        foreach (BoostStaticInfo boostInfo in ConfigManager.inst.DB_Boosts.Item2Boosts.Values)
        {
            // Only the first entry whose category and type both match is used; when none matches,
            // Data stays unset and Refresh is not called.
            if (boostInfo.Category == scourdata.Category)
            {
                if (scourdata.Type != boostInfo.Type)
                    continue;

                scourdata.Data = boostInfo;
                scourdata.Refresh();
                break;
            }
        }

        _data = scourdata;
    }

    public BetterList<BoostsListItem> items = new BetterList<BoostsListItem>();
    void UpdateUI()
    {
        // Hidden while rows are built and shown again in ResetTabel just before repositioning.
        scrollView.gameObject.SetActive(false);
        if(_data == null)
            CreateUIData();
        title.text = _data.Title;

        if (_data != null && _data is BuffFromItemData)
        {
            BuffFromItemData bData = _data as BuffFromItemData;
            List<ItemStaticInfo> dataSource = bData.FindItems();

            // The empty notice shows only when FindItems returns no items.
            if (emptyGo != null)
            {
                if(dataSource == null || dataSource.Count == 0)
                    NGUITools.SetActive(emptyGo, true);
                else
                    NGUITools.SetActive(emptyGo, false);
            }
            
            for (int i = 0; i < dataSource.Count; i++)
            {
                ItemStaticInfo info = dataSource[i];
                BoostStaticInfo bInfo = ConfigManager.inst.DB_Boosts.Item2Boosts[info.internalId];
                // The row's price comes from the shop entry named by the boost's ShopItemID.
                ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(bInfo.ShopItemID);

                CreateBoostListItem(info, shopInfo);
            }
        }

        ResetTabel();        
    }

    private void ResetTabel()
    {
        scrollView.gameObject.SetActive(true);
        // The grid repositions first so the scroll view resets against the final layout.
        grid.Reposition();
        scrollView.ResetPosition();
    }

    void OnRepositionHandler()
    {
        grid.onReposition -= OnRepositionHandler;
        scrollView.ResetPosition();
    }

    void CreateBoostListItem(ItemStaticInfo info, ShopStaticInfo shopInfo = null)
    {
        // The prefab is briefly activated so the pooled clone starts active, then hidden again so
        // the template stays out of view.
        itemPrefab.gameObject.SetActive(true);

        GameObject itemObj = pools.AddChild(grid.gameObject);
        BoostsListItem item = NGUITools.AddMissingComponent<BoostsListItem>(itemObj);
        // The shop info is set before SetItem because SetItem redraws at once and reads the shop
        // entry for the price.
        item.SetShopItem(shopInfo);
        item.SetItem(info);
        // The owner link lets the row close this dialog after buying or using.
        item.owner = this;
        
        itemPrefab.gameObject.SetActive(false);
        
        items.Add(item);
    }
    
    void Clear()
    {
        // Each row is hidden and cleared, which removes its event subscriptions, before going back
        // to the pool.
        foreach (BoostsListItem container in items)
        {
            container.gameObject.SetActive(false);
            container.Clear();
            pools.Release(container.gameObject);
        }

        items.Clear();
    }
}
