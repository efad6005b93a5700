/*
 * Shows the artifact shop dialog, which holds the player's gold balance, a table of regular
 * artifact offers built from the shop config, and an embedded special-sale view. OnShow prepares
 * the item pool, subscribes to user data updates and fills all three parts, and OnHide undoes the
 * subscription and returns each item to the pool. A regular item's purchase-finished event
 * refreshes only the special-sale view, while gold changes reach the label through the user data
 * event.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
using DB;

public class ArtifactSaleStoreDlg : UI.Dialog 
{
    public UILabel currency;
    public ArtifactSpecialSaleView specialSaleView;
    public UIScrollView scrollView;
    public UITable table;
    public GameObject itemPrefab;
    public GameObject itemRoot;

    /// <summary>
    /// Regular items are keyed by their position in the sorted config list, so keys run from 0 to
    /// count minus one. ClearData empties the dictionary before each rebuild, so Add never meets a
    /// duplicate key.
    /// </summary>
    private Dictionary<int, ArtifactNormalSaleItemRenderer> _itemDict = new Dictionary<int, ArtifactNormalSaleItemRenderer>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // The pool needs its prefab and parent before UpdateUI and CreateItemRenderer take objects
        // from it.
        _itemPool.Initialize(itemPrefab, itemRoot);

        AddEventHandler();
        UpdateTips();
        UpdateUI();
        UpdateSpecialSaleUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        RemoveEventHandler();
        ClearData();
        specialSaleView.ClearData();
    }

    public void OnBuyGoldBtnPressed()
    {
        OperationTrace.TraceClickGetMoreButton(name);
        Utils.ShowIAPStore(null);
    }

    private void UpdateTips()
    {
        currency.text = Utils.FormatThousands(PlayerData.inst.userData.currency.gold.ToString());
    }

    private void UpdateUI()
    {
        ClearData();

        List<ArtifactShopInfo> artifactShopInfoList = ConfigManager.inst.DB_ArtifactShop.GetArtifactShopInfoList();
        if (artifactShopInfoList != null)
        {
            // Sorts the returned list in place by ascending priority, so an offer with priority 1
            // is placed above one with priority 5.
            artifactShopInfoList.Sort(delegate (ArtifactShopInfo a, ArtifactShopInfo b) { return a.priority.CompareTo(b.priority); });
            for (int i = 0; i < artifactShopInfoList.Count; ++i)
            {
                ArtifactNormalSaleItemRenderer itemRenderer = CreateItemRenderer(artifactShopInfoList[i]);
                _itemDict.Add(i, itemRenderer);
            }
        }

        Reposition();
    }

    private void UpdateSpecialSaleUI()
    {
        specialSaleView.UpdateUI();
    }

    private void OnArtifactBuyFinished()
    {
        UpdateSpecialSaleUI();
    }

    private void ClearData()
    {
        foreach (var item in _itemDict)
        {
            item.Value.ClearData();
            // Unhooks the handler attached in CreateItemRenderer, so the renderer no longer calls
            // back into this dialog after it goes back to the pool.
            item.Value.onBuyFinished -= OnArtifactBuyFinished;
            GameObject go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();
        //need to hide then show! otherwise contents inside will loss
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    private ArtifactNormalSaleItemRenderer CreateItemRenderer(ArtifactShopInfo artifactShopInfo)
    {
        GameObject go = _itemPool.AddChild(table.gameObject);
        go.SetActive(true);
        ArtifactNormalSaleItemRenderer itemRenderer = go.GetComponent<ArtifactNormalSaleItemRenderer>();
        itemRenderer.SetData(artifactShopInfo);
        itemRenderer.onBuyFinished += OnArtifactBuyFinished;
        return itemRenderer;
    }

    #region EventHandler
    private void OnUserDataUpdated(long uid)
    {
        // Updates for other users are ignored, so only the local player's record changes the gold
        // label.
        if (uid == PlayerData.inst.uid)
        {
            UpdateTips();
        }
    }
    #endregion

    #region private
    private void AddEventHandler()
    {
        DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdated;
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdated;
    }
    #endregion
}
