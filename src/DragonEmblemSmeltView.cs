/*
 * Shows what is currently placed in the smelter: one pooled sell slot per item in the manager's
 * smelter dictionary. Show rebuilds everything from scratch each time, clearing and pooling the
 * old slots before building new ones, then lays out the table and resets the scroll view. The view
 * holds no subscriptions of its own, so it shows the dictionary as it was when Show ran.
 */
using System.Collections.Generic;

using UnityEngine;

public class DragonEmblemSmeltView : MonoBehaviour
{
    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UITable _table;
    [SerializeField]
    private GameObject _itemPrefab;

    /// <summary>
    /// Keyed by item ID, so each item appears at most once.
    /// </summary>
    private Dictionary<long, DragonEmblemSmeltSellSlot> _itemDict = new Dictionary<long, DragonEmblemSmeltSellSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public void Show()
    {
        ClearData();
        foreach (var item in DragonEmblemManager.Instance.SmelterItemDict)
        {
            // Items whose amount is 0 or less get no slot; for example an entry of 0 is skipped.
            if (item.Value > 0)
            {
                var go = GenerateSlot();
                go.SetData(item.Key, item.Value);
                _itemDict.Add(item.Key, go);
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
        foreach (var item in _itemDict)
        {
            var go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        // Slots are released into the pool first, then the pool itself is cleared.
        _itemPool.Clear();
    }

    private void Reposition()
    {
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    private DragonEmblemSmeltSellSlot GenerateSlot()
    {
        // The pool is set up on every call, so the first slot after a Clear still has a prefab and
        // parent.
        _itemPool.Initialize(_itemPrefab, _table.gameObject);
        GameObject go = _itemPool.AddChild(_table.gameObject);
        go.SetActive(true);
        var emblemItem = go.GetComponent<DragonEmblemSmeltSellSlot>();
        return emblemItem;
    }
}
