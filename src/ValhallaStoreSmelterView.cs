/*
 * Shows the current smelting picks as a list of slots, rebuilt from the shared pick map on each
 * Show and emptied on Hide. The dialog calls Show after each pick change and after smelting.
 */
using UnityEngine;
using DB;
using System.Collections.Generic;


public class ValhallaStoreSmelterView : MonoBehaviour
{
    [SerializeField] private UIScrollView _scrollView;
    [SerializeField] private UITable _table;
    [SerializeField] private GameObject _itemPrefab;

    /// <summary>
    /// Keyed by item id, which is unique because the pick map is keyed the same way.
    /// </summary>
    private Dictionary<long, ValhallaStoreSmelterSlot> _itemDict = new Dictionary<long, ValhallaStoreSmelterSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public void Show()
    {
        ClearData();

        foreach (var smelterPair in ValhallaPayload.Instance.SmelterItemDict)
        {
            // Entries with a count of zero or less get no slot.
            if (smelterPair.Value > 0)
            {
                ValhallaStoreSmelterSlot item = GenerateSlot();
                item.SetData(smelterPair.Key, smelterPair.Value);
                _itemDict.Add(smelterPair.Key, item);
            }
        }

        Reposition();
    }

    public void Hide()
    {
        ClearData();
    }

    private void ClearData()
    {
        foreach (var pair in _itemDict)
        {
            GameObject obj = pair.Value.gameObject;
            obj.SetActive(false);
            _itemPool.Release(obj);
        }

        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }
      
    private ValhallaStoreSmelterSlot GenerateSlot()
    {
        _itemPool.Initialize(_itemPrefab, _table.gameObject);
        GameObject obj = _itemPool.AddChild(_table.gameObject);
        obj.SetActive(true);
        ValhallaStoreSmelterSlot smelterSlot = obj.GetComponent<ValhallaStoreSmelterSlot>();
        return smelterSlot;
    }
}
