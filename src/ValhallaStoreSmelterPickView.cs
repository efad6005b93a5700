/*
 * Builds the list of items the player can pick for smelting, either for all categories or for one
 * category. Show throws away the current slots and rebuilds them from config, keeping only entries
 * whose item the player owns at least once. A placeholder is shown when none remain. Slots come
 * from a pool and are detached from the change event before being released.
 */
using UnityEngine;
using DB;
using System.Collections.Generic;


public class ValhallaStoreSmelterPickView : MonoBehaviour
{
    [SerializeField] private GameObject _objNoItem2Pick;
    [SerializeField] private UIScrollView _scrollView;
    [SerializeField] private UITable _table;
    [SerializeField] private GameObject _itemPrefab;

    private Dictionary<int, ValhallaStoreSmelterPickSlot> _itemDict = new Dictionary<int, ValhallaStoreSmelterPickSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public void Show(object categoryId)
    {
        ClearData();

        List<AllianceHeroHallSmelterInfo> smelterList = new List<AllianceHeroHallSmelterInfo>();
        List<AllianceHeroHallSmelterInfo> pickedSmelterList = new List<AllianceHeroHallSmelterInfo>();
        // The dialog passes either the string "all" or a category id. The cast below unboxes the
        // id, so a non-"all" id has to be a boxed long.
        if (categoryId.ToString() == "all")
        {
            smelterList = ConfigManager.inst.DB_AllianceHeroHallSmelter.GetInfoList();
        }
        else
        {
            smelterList = ConfigManager.inst.DB_AllianceHeroHallSmelter.GetInfoListByCategoryId((long)categoryId);
        }

        // A null list from config leaves the view empty, with the placeholder shown.
        if (smelterList != null)
        {
            for (int i = 0; i < smelterList.Count; ++i)
            {
                long count = ItemBag.Instance.GetItemCount(smelterList[i].disbandItemId);
                if (count > 0)
                {
                    pickedSmelterList.Add(smelterList[i]);
                }
            }
        }

        for (int i = 0; i < pickedSmelterList.Count; i++)
        {
            ValhallaStoreSmelterPickSlot item = GenerateSlot();
            item.SetData(pickedSmelterList[i]);
            // Keyed by position in the filtered list and used only for iteration.
            _itemDict.Add(i, item);
        }

        NGUITools.SetActive(_objNoItem2Pick, _itemDict.Count <= 0);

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
            // Drops the slot's event subscription so released slots stop redrawing on pick
            // changes.
            pair.Value.ClearData();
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
    
    private ValhallaStoreSmelterPickSlot GenerateSlot()
    {
        _itemPool.Initialize(_itemPrefab, _table.gameObject);
        GameObject obj = _itemPool.AddChild(_table.gameObject);
        obj.SetActive(true);
        ValhallaStoreSmelterPickSlot smelterSlot = obj.GetComponent<ValhallaStoreSmelterPickSlot>();
        return smelterSlot;
    }
}
