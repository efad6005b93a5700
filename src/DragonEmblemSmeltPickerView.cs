/*
 * Lists the emblems of one type that can be picked for smelting, one pooled pick slot each, and
 * shows a placeholder when there are none. Show first tears down the current slots, then builds a
 * fresh slot per manager entry, keyed by its position in the list, and lays out the table. Tearing
 * down calls each slot's ClearData before pooling it, so no hidden slot keeps listening for smelt
 * changes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class DragonEmblemSmeltPickerView : MonoBehaviour
{
    [SerializeField]
    private GameObject _objNoItem2Pick;
    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UITable _table;
    [SerializeField]
    private GameObject _itemPrefab;

    /// <summary>
    /// Keys are 0, 1, 2 and so on, in the order the manager returned the entries.
    /// </summary>
    private Dictionary<int, DragonEmblemSmeltPickSlot> _itemDict = new Dictionary<int, DragonEmblemSmeltPickSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public void Show(long type)
    {
        ClearData();

        var result = DragonEmblemManager.Instance.GetSmeltInfoList(type);
        var index = 0;
        foreach (var item in result)
        {
            var go = GenerateSlot();
            go.SetData(item);
            _itemDict.Add(index, go);
            index++;
        }

        // The placeholder appears only when no slot was built.
        NGUITools.SetActive(_objNoItem2Pick, _itemDict.Count <= 0);

        Reposition();
    }

    public void Hide()
    {
        ClearData();
    }

    private void ClearData()
    {
        foreach (var item in _itemDict)
        {
            // Unsubscribes the slot from smelt changes before it is disabled and pooled.
            item.Value.ClearData();
            var go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        // Setting repositionNow and then calling Reposition lays the table out at once, and the
        // scroll view is reset so the list starts at its top.
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    private DragonEmblemSmeltPickSlot GenerateSlot()
    {
        // Initializes the pool with the prefab and table on every call, so the pool is ready even
        // on the first slot after a Clear.
        _itemPool.Initialize(_itemPrefab, _table.gameObject);
        GameObject go = _itemPool.AddChild(_table.gameObject);
        go.SetActive(true);
        var emblemItem = go.GetComponent<DragonEmblemSmeltPickSlot>();
        return emblemItem;
    }
}
