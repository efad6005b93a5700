/*
 * Builds one row per resource entry of a warehouse by cloning a template under the table,
 * numbering rows from 1. It then repositions the table and resets the scroll view. Rows are kept
 * in m_allItems so that Clear can destroy them. SetWarehouseData adds rows without removing
 * earlier ones, so call Clear first to rebuild the list.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;

public class AllianceStorageSlotItemContainer : MonoBehaviour
{
    public GameObject           m_itemTemplate;
    public UITable              m_resourceTable;
    public UIScrollView         m_resourceScrollView;
    protected List<GameObject>  m_allItems = new List<GameObject>();
    
    public void SetWarehouseData(AllianceWareHouseData warehouseData)
    {
        int index = 1;
        foreach (var pair in warehouseData.Resource)
        {
            var item = CreateItem();
            item.SetData(index++, pair.Key, pair.Value);
            item.ParentTable = m_resourceTable;
        }

        m_resourceTable.Reposition();
        m_resourceScrollView.ResetPosition();
    }

    private AllianceStorageSlotItem CreateItem()
    {
        var go = Utils.DuplicateGOB(m_itemTemplate);
        go.transform.SetParent(m_resourceTable.transform);

        m_allItems.Add(go);

        var item = go.GetComponent<AllianceStorageSlotItem>();
        // Activates the clone so it shows and takes part in the table layout.
        NGUITools.SetActive(go, true);

        return item;
    }

    public void Clear()
    {
        foreach(var go in m_allItems)
        {
            Destroy(go);
        }

        m_allItems.Clear();
    }
}
