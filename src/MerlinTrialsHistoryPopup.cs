/*
 * Shows the player's Merlin Trials battle history as a scrollable list of pooled slots. Each time
 * the popup is shown, the pool is bound to the slot prefab under the table. UpdateUI then clears
 * old slots, shows the empty-history marker and asks MerlinTrialsPayload for the war logs. When
 * that request succeeds, one slot is built per entry in the reply's "logs" list, the marker is
 * hidden if any slot exists, and the table and scroll view are laid out again. Hiding the popup
 * hands every slot back to the pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class MerlinTrialsHistoryPopup : Popup
{
    [SerializeField]
    private GameObject _objNoHistory;
    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UITable _table;
    [SerializeField]
    private GameObject _itemPrefab = null;

    /// <summary>
    /// Slots currently on screen, keyed by their index in the received logs list, so ClearData can
    /// find each one and release it.
    /// </summary>
    private Dictionary<int, MerlinTrialsHistorySlot> _itemDict = new Dictionary<int, MerlinTrialsHistorySlot>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        _itemPool.Initialize(_itemPrefab, _table.gameObject);
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearData();
    }

    public void OnClosePress()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    private void ClearData()
    {
        foreach (var kvp in _itemDict)
        {
            GameObject go = kvp.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        // Forces the table to lay out the newly added slots right away, then moves the scroll view
        // back to its start.
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    private MerlinTrialsHistorySlot GenerateSlot(MerlinTrialsPayload.HistoryData historyData)
    {
        GameObject slotObj = _itemPool.AddChild(_table.gameObject);
        slotObj.SetActive(true);
        MerlinTrialsHistorySlot slot = slotObj.GetComponent<MerlinTrialsHistorySlot>();
        slot.SetData(historyData);
        return slot;
    }

    private void UpdateUI()
    {
        // Clearing first keeps slots from an earlier show from piling up alongside the new ones.
        ClearData();

        // The marker stays visible until a successful reply arrives; if the request fails it is
        // never hidden.
        NGUITools.SetActive(_objNoHistory, true);

        MerlinTrialsPayload.Instance.GetWarLogs(delegate (bool ret, object data) {
            if (ret)
            {
                Hashtable hash = data as Hashtable;
                if (hash != null && hash.ContainsKey("logs"))
                {
                    ArrayList historyList = hash["logs"] as ArrayList;
                    if (historyList != null)
                    {
                        for (int i = 0; i < historyList.Count; i++)
                        {
                            MerlinTrialsPayload.HistoryData historyData = new MerlinTrialsPayload.HistoryData(historyList[i] as Hashtable);
                            MerlinTrialsHistorySlot slot = GenerateSlot(historyData);
                            _itemDict.Add(i, slot);
                        }
                    }
                }
                NGUITools.SetActive(_objNoHistory, _itemDict.Count <= 0);
                Reposition();
            }
        });
    }
}
