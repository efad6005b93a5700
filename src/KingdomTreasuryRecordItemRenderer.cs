/*
 * Shows one treasury log entry: a localized description built from the record's fields and date,
 * over a nested grid of resource rows that reuse KingdomTreasuryItemRenderer. SetData stores the
 * record, remembers the frame's starting position and height, prepares the pool and calls
 * UpdateUI. UpdateUI fills the description parameters and builds the resource rows through
 * ShowSubRecordContent. It then resizes the background frame from the measured content bounds and
 * shifts the frame down by half of the height change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KingdomTreasuryRecordItemRenderer : MonoBehaviour {
    public UILabel recordDesc;
    public UISprite recordFrame;
    public UIGrid grid;
    public GameObject itemPrefab;
    public GameObject itemRoot;
    private string _recordType;
    private long _recordTime;
    private Hashtable _recordData;
    /// <summary>
    /// These are the baseline for the resize in UpdateUI and are read from the frame's current
    /// values on every SetData call.
    /// </summary>
    private Vector3 _recordFramePosition;
    private int _recordFrameHeight;
    private Dictionary<int, KingdomTreasuryItemRenderer> _itemDict = new Dictionary<int, KingdomTreasuryItemRenderer>();
    private GameObjectPool _itemPool = new GameObjectPool();
    
    public void SetData(string recordType, long recordTime, Hashtable recordData) {
        _recordType = recordType;
        _recordTime = recordTime;
        _recordData = recordData;
        _recordFramePosition = recordFrame.transform.localPosition;
        _recordFrameHeight = recordFrame.height;
        
        // The pool must be ready before UpdateUI, which creates rows through it.
        _itemPool.Initialize(itemPrefab, itemRoot);

        UpdateUI();
    }

    /// <summary>
    /// Only UpdateUI calls this, after its null check, so _recordData is non-null here.
    /// </summary>
    private void ShowSubRecordContent() {
        ClearData();
        
        Hashtable resData = _recordData["resource"] as Hashtable;
        if(resData != null) {
            long foodRes = 0;
            long woodRes = 0;
            long oreRes = 0;
            long silverRes = 0;
            long steelRes = 0;
            DB.DatabaseTools.UpdateData(resData, "food", ref foodRes);
            DB.DatabaseTools.UpdateData(resData, "wood", ref woodRes);
            DB.DatabaseTools.UpdateData(resData, "ore", ref oreRes);
            DB.DatabaseTools.UpdateData(resData, "silver", ref silverRes);
            DB.DatabaseTools.UpdateData(resData, "steel", ref steelRes);
            
            Dictionary<string, long> resDic = new Dictionary<string, long>();
            resDic.Add("food", foodRes);
            resDic.Add("wood", woodRes);
            resDic.Add("ore", oreRes);
            resDic.Add("silver", silverRes);
            resDic.Add("steel", steelRes);

            int index = 0;
            foreach(string key in resDic.Keys) {
                // Unlike the treasury popup, only amounts above zero get a row, so an entry lists
                // only its nonzero resources.
                if(resDic[key] > 0) {
                    KingdomTreasuryItemRenderer renderer = CreateItemRenderer(key, resDic[key]);
                    _itemDict.Add(index++, renderer);
                }
            }
        }
        
        Reposition();
    }

    private void UpdateUI() {
        if(_recordData == null) {
            return;
        }
        
        string descKey = string.Empty;
        Dictionary<string, string> param = new Dictionary<string, string>();
        // Parameter "0" is the formatted date, and the other parameters depend on the record type.
        param.Add("0", Utils.FormatTimeYYYYMMDD(_recordTime, "-"));
        if(_recordType == "assign_log") {
            descKey = "throne_treasury_distribution_history_description";
            string king = string.Empty;
            string target = string.Empty; 
            DB.DatabaseTools.UpdateData(_recordData, "king", ref king);
            DB.DatabaseTools.UpdateData(_recordData, "target", ref target);
            param.Add("1", king);
            param.Add("2", target);
        }
        else {
            // Any type other than assign_log is treated as a tax record, which fills parameters 1
            // to 4 with kingdom names and ids.
            descKey = "throne_treasury_tax_history_description";
            string kingdom = string.Empty;
            string targetKindom = string.Empty; 
            long kingdomId = -1;
            long targetKingdomId = -1;
            DB.DatabaseTools.UpdateData(_recordData, "kingdom_name", ref kingdom);
            DB.DatabaseTools.UpdateData(_recordData, "target_kingdom_name", ref targetKindom);
            DB.DatabaseTools.UpdateData(_recordData, "kingdom_id", ref kingdomId);
            DB.DatabaseTools.UpdateData(_recordData, "target_kingdom_id", ref targetKingdomId);
            // An empty kingdom name falls back to the localized id_kingdom text.
            param.Add("1", string.IsNullOrEmpty(kingdom) ? Utils.XLAT("id_kingdom") : kingdom);
            param.Add("2", kingdomId.ToString());
            param.Add("3", string.IsNullOrEmpty(targetKindom) ? Utils.XLAT("id_kingdom") : targetKindom);
            param.Add("4", targetKingdomId.ToString());
        }
        
        // Rows must exist before the sizing below, because the sizing depends on _itemDict.Count
        // and on the item root's bounds.
        ShowSubRecordContent();

        recordDesc.text = I2.Loc.ScriptLocalization.GetWithPara(descKey, param, true);
        // With no rows the frame is twice this object's half-height. With one or two rows the item
        // root's half-height counts 2.25 times, and with more rows it counts 1.8 times. For
        // example, half-heights of 60 and 40 with two rows give 60 + 40 × 2.25 = 150.
        float heightBgRatio = 0;
        float heightItemRatio = 1;
        if(_itemDict.Count <= 0) {
            heightItemRatio = 2;
        }
        else if(_itemDict.Count <= 2) {
            heightBgRatio = 2.25f;
        }
        else {
            heightBgRatio = 1.8f;
        }
        
        recordFrame.height = (int)(NGUIMath.CalculateRelativeWidgetBounds(this.transform).extents.y * heightItemRatio + 
            NGUIMath.CalculateRelativeWidgetBounds(itemRoot.transform).extents.y * heightBgRatio);

        // A frame that started at 100 and now measures 150 gives 50 and moves down 25; the halving
        // uses integer division, so 51 also moves it 25.
        int heightAddition = recordFrame.height - _recordFrameHeight;
        
        recordFrame.transform.localPosition = new Vector3(_recordFramePosition.x,
            _recordFramePosition.y - heightAddition / 2,
            _recordFramePosition.z);
    }

    private void ClearData() {
        foreach(KeyValuePair<int, KingdomTreasuryItemRenderer> pair in _itemDict) {
            GameObject obj = pair.Value.gameObject;
            obj.SetActive(false);
            _itemPool.Release(obj);
        }

        _itemDict.Clear();
        _itemPool.Clear();
    }

    /// <summary>
    /// Only this inner grid is repositioned, because the owning popup's table lays out the records
    /// themselves.
    /// </summary>
    private void Reposition() {
        grid.repositionNow = true;
        grid.Reposition();
    }

    private KingdomTreasuryItemRenderer CreateItemRenderer(string resType, long resAmount) {
        GameObject item = _itemPool.AddChild(grid.gameObject);
        item.SetActive(true);

        KingdomTreasuryItemRenderer itemRenderer = item.GetComponent<KingdomTreasuryItemRenderer>();
        itemRenderer.SetData(resType, resAmount);
        return itemRenderer;
    }
}
