/*
 * Popup listing treasury log entries, either distribution or tax records, with the newest first.
 * OnShow reads the record type and list from its Parameter, prepares the pool and calls
 * ShowRecordContent. ShowRecordContent sets the title, pairs each record with its time, sorts the
 * pairs, and creates one pooled KingdomTreasuryRecordItemRenderer per record under the table. A
 * no-record node appears for a null or empty list, and the table layout runs in a delayed call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class KingdomTreasuryRecordPopup : Popup {
    public GameObject noRecordNode;
    public UILabel panelTitle;
    public UIScrollView scrollView;
    public UITable table;
    public GameObject itemPrefab;
    public GameObject itemRoot;
    private string _recordType;
    private ArrayList _recordData;
    private Dictionary<int, KingdomTreasuryRecordItemRenderer> _itemDict = new Dictionary<int, KingdomTreasuryRecordItemRenderer>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public class Parameter : PopupParameter {
        public string recordType;
        public ArrayList recordData;
    }
    
    public override void OnShow(UIControler.UIParameter orgParam) {
        base.OnShow(orgParam);
        
        Parameter param = orgParam as Parameter;
        if(param != null) {
            _recordType = param.recordType;
            _recordData = param.recordData;
        }

        _itemPool.Initialize(itemPrefab, itemRoot);
        
        ShowRecordContent();
    }

    public override void OnHide(UIControler.UIParameter orgParam) {
        base.OnHide(orgParam);
        
        ClearData();
    }

    public void OnCloseBtnPressed() {
        UIManager.inst.ClosePopup(ID);
    }

    private void ShowRecordContent() {
        // Any type other than assign_log gets the tax history title.
        if(_recordType == "assign_log") {
            panelTitle.text = Utils.XLAT("throne_treasury_uppercase_distribution_history");
        }
        else {
            panelTitle.text = Utils.XLAT("throne_treasury_uppercase_tax_history");
        }
        
        ClearData();

        if(_recordData != null) {
            List<KeyValuePair<long, Hashtable>> recordList = new List<KeyValuePair<long, Hashtable>>();
            for(int i = 0; i < _recordData.Count; ++i) {
                // Elements that are not Hashtables still get a row with time 0 and null data, and
                // the row renderer then skips filling it.
                Hashtable record = _recordData[i] as Hashtable;
                long recordTime = 0;
                if(record != null) {
                    DB.DatabaseTools.UpdateData(record, "time", ref recordTime);
                }
                recordList.Add(new KeyValuePair<long, Hashtable>(recordTime, record));
            }
        
            // Sorts by descending time, so times 300, 100, 200 become 300, 200, 100; List.Sort
            // does not keep the order of equal times.
            recordList.Sort((a, b) => { return b.Key.CompareTo(a.Key); });
        
            for(int i = 0; i < recordList.Count; ++i) {
                KingdomTreasuryRecordItemRenderer renderer = CreateItemRenderer(_recordType, recordList[i].Key, recordList[i].Value);
                _itemDict.Add(i, renderer);
            }
        }

        // This depends on the raw list, so any non-empty list hides the node.
        NGUITools.SetActive(noRecordNode, _recordData == null || _recordData.Count <= 0);
        
        // Layout is deferred by 0.01 seconds through Utils.ExecuteInSecs instead of running inside
        // this call.
        Utils.ExecuteInSecs(0.01f, delegate () {
            Reposition();
        });
    }

    private void ClearData() {
        foreach(KeyValuePair<int, KingdomTreasuryRecordItemRenderer> pair in _itemDict) {
            GameObject obj = pair.Value.gameObject;
            obj.SetActive(false);
            _itemPool.Release(obj);
        }
        
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition() {
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    private KingdomTreasuryRecordItemRenderer CreateItemRenderer(string recordType, long recordTime, Hashtable recordData) {
        // Rows are parented under the table, and GetComponent needs the prefab to carry a
        // KingdomTreasuryRecordItemRenderer.
        GameObject item = _itemPool.AddChild(table.gameObject);
        item.SetActive(true);

        KingdomTreasuryRecordItemRenderer itemRenderer = item.GetComponent<KingdomTreasuryRecordItemRenderer>();
        itemRenderer.SetData(recordType, recordTime, recordData);
        return itemRenderer;
    }
}
