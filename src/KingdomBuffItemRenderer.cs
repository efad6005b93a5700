/*
 * Fills a UITable with one pooled sub-item per buff of a single buff type. SetData stores the
 * type, initializes the pool and rebuilds the list. A rebuild first returns the previous items
 * through ClearData, then filters KingdomBuffDataList by type and orders the result. Kingdom buffs
 * are ordered by start time, alliance buffs by buffId, and the other types keep payload order.
 * Each sub-item's finish event is forwarded through onKingdomBuffFinished so the owner can react.
 */
using System.Collections.Generic;
using System;
using DB;
using UnityEngine;

public class KingdomBuffItemRenderer : MonoBehaviour
{
    public UITable table;
    public GameObject itemPrefab;
    public GameObject itemRoot;
    /// <summary>
    /// Raised whenever any sub-item reports that its buff finished.
    /// </summary>
    public Action onKingdomBuffFinished;

    /// <summary>
    /// Keys are list positions 0..n-1. ClearData empties the dictionary before each rebuild, so Add
    /// never meets a duplicate key.
    /// </summary>
    private Dictionary<int, KingdomBuffSubItemRenderer> _itemDict = new Dictionary<int, KingdomBuffSubItemRenderer>();
    private GameObjectPool _itemPool = new GameObjectPool();

    private KingdomBuffPayload.KingdomBuffType _buffType;

    public void SetData(KingdomBuffPayload.KingdomBuffType buffType)
    {
        _buffType = buffType;
        // The pool is initialized again on every SetData call, before the rebuild.
        _itemPool.Initialize(itemPrefab, itemRoot);
        UpdateUI();
    }

    private void UpdateUI()
    {
        // Returns the old items to the pool first, so a rebuild never shows stale entries.
        ClearData();

        switch (_buffType)
        {
            case KingdomBuffPayload.KingdomBuffType.KINGDOM:
                // FindAll returns a new list, so the sort below does not reorder the shared
                // payload list. Unlike the other cases, this one leaves the renderer's active
                // state unchanged.
                List<KingdomBuffPayload.KingdomBuffData> kingdomBuffList = KingdomBuffPayload.Instance.KingdomBuffDataList.FindAll(x => x.buffType == _buffType);
                if (kingdomBuffList != null)
                {
                    // sort by start time
                    kingdomBuffList.Sort((a, b) => a.startTime.CompareTo(b.startTime));

                    for (int i = 0; i < kingdomBuffList.Count; ++i)
                    {
                        KingdomBuffSubItemRenderer renderer = CreateItemRenderer(kingdomBuffList[i]);
                        _itemDict.Add(i, renderer);
                    }
                }
                break;
            case KingdomBuffPayload.KingdomBuffType.ALLIANCE:
                List<KingdomBuffPayload.KingdomBuffData> allianceBuffList = KingdomBuffPayload.Instance.KingdomBuffDataList.FindAll(x => x.buffType == _buffType);
                // Hides the whole renderer when no buff of this type exists; for example, with no
                // alliance buffs this section disappears.
                NGUITools.SetActive(gameObject, allianceBuffList != null && allianceBuffList.Count > 0);
                if (allianceBuffList != null)
                {
                    // sort buff by buffId
                    allianceBuffList.Sort((a, b) => a.buffId.CompareTo(b.buffId));

                    for (int i = 0; i < allianceBuffList.Count; ++i)
                    {
                        KingdomBuffSubItemRenderer renderer = CreateItemRenderer(allianceBuffList[i]);
                        _itemDict.Add(i, renderer);
                    }
                }
                break;
            case KingdomBuffPayload.KingdomBuffType.INDIVIDUAL:
                // Individual buffs are not sorted and keep the order they have in the payload
                // list.
                List<KingdomBuffPayload.KingdomBuffData> individualBuffList = KingdomBuffPayload.Instance.KingdomBuffDataList.FindAll(x => x.buffType == _buffType);
                NGUITools.SetActive(gameObject, individualBuffList != null && individualBuffList.Count > 0);
                if (individualBuffList != null)
                {
                    for (int i = 0; i < individualBuffList.Count; ++i)
                    {
                        KingdomBuffSubItemRenderer renderer = CreateItemRenderer(individualBuffList[i]);
                        _itemDict.Add(i, renderer);
                    }
                }
                break;
            case KingdomBuffPayload.KingdomBuffType.HEAL_TROOP:
                List<KingdomBuffPayload.KingdomBuffData> healTroopBuffList = KingdomBuffPayload.Instance.KingdomBuffDataList.FindAll(x => x.buffType == _buffType);
                // As with the other types, an empty filtered list hides this section.
                NGUITools.SetActive(gameObject, healTroopBuffList != null && healTroopBuffList.Count > 0);
                if (healTroopBuffList != null)
                {
                    for (int i = 0; i < healTroopBuffList.Count; ++i)
                    {
                        KingdomBuffSubItemRenderer renderer = CreateItemRenderer(healTroopBuffList[i]);
                        _itemDict.Add(i, renderer);
                    }
                }
                break;
        }

        // Lays out the table once, after all children have been added.
        Reposition();
    }

    public void ClearData()
    {
        foreach (var item in _itemDict)
        {
            item.Value.ClearData();
            // Unsubscribing before releasing keeps a reused pooled item from also raising its
            // finish event through this renderer.
            item.Value.onKingdomBuffFinished -= OnKingdomBuffFinished;
            var sObj = item.Value.gameObject;
            sObj.SetActive(false);
            _itemPool.Release(sObj);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        // Flags the table for repositioning and also repositions it now, so the new rows are
        // placed in the same frame.
        table.repositionNow = true;
        table.Reposition();
    }

    private KingdomBuffSubItemRenderer CreateItemRenderer(KingdomBuffPayload.KingdomBuffData buffData)
    {
        // The pooled object is parented under the table, so the table lays it out.
        var obj = _itemPool.AddChild(table.gameObject);
        obj.SetActive(true);
        KingdomBuffSubItemRenderer renderer = obj.GetComponent<KingdomBuffSubItemRenderer>();
        renderer.SetData(buffData);

        renderer.onKingdomBuffFinished += OnKingdomBuffFinished;

        return renderer;
    }

    private void OnKingdomBuffFinished()
    {
        // The event is forwarded only when an owner has subscribed.
        if (onKingdomBuffFinished != null)
        {
            onKingdomBuffFinished();
        }
    }
}
