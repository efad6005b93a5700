/*
 * Builds the special-sale row as three slot cards numbered 1 to 3. Each card shows the sale data
 * whose Slot matches its number, or an empty card if none does. UpdateUI initializes the pool,
 * clears the previous cards and builds new ones. The owning dialog calls ClearData when it is
 * hidden, so each card drops its timer subscription.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArtifactSpecialSaleView : MonoBehaviour
{
    private const int ARTIFACT_SPECIAL_SALE_COUNT = 3;

    public UIScrollView scrollView;
    public UITable table;
    public GameObject itemPrefab;
    public GameObject itemRoot;

    private Dictionary<int, ArtifactSpecialSaleItemRenderer> _itemDict = new Dictionary<int, ArtifactSpecialSaleItemRenderer>();
    private GameObjectPool _itemPool = new GameObjectPool();
    #region public
    public void UpdateUI()
    {
        Initialize();
        ClearData();

        List<ArtifactSpecialSaleData> dataList = ArtifactSalePayload.Instance.GetArtifactSpecialSaleDataList();
        // Three cards are created even when the list is null or shorter, so the layout keeps its
        // size. A slot number with no matching data passes null.
        for (int i = 1; i <= ARTIFACT_SPECIAL_SALE_COUNT; ++i)
        {
            ArtifactSpecialSaleItemRenderer itemRenderer = CreateItemRenderer(dataList == null ? null : dataList.Find(x => x.Slot == i));
            _itemDict.Add(i, itemRenderer);
        }

        Reposition();
    }

    private void Initialize()
    {
        _itemPool.Initialize(itemPrefab, itemRoot);
    }

    public void ClearData()
    {
        foreach (var item in _itemDict)
        {
            // Lets the card unsubscribe from the per-second event before it goes back to the pool.
            item.Value.ClearData();
            GameObject go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }
    #endregion

    #region private
    private void Reposition()
    {
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();
        //need to hide then show! otherwise contents inside will loss
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    private ArtifactSpecialSaleItemRenderer CreateItemRenderer(ArtifactSpecialSaleData saleData)
    {
        GameObject go = _itemPool.AddChild(table.gameObject);
        go.SetActive(true);
        ArtifactSpecialSaleItemRenderer itemRenderer = go.GetComponent<ArtifactSpecialSaleItemRenderer>();
        itemRenderer.SetData(saleData);
        return itemRenderer;
    }
    #endregion
}
