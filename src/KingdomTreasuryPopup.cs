/*
 * Popup that lists the kingdom treasury. OnShow takes the treasury Hashtable from its Parameter,
 * prepares the row pool and builds the view. ShowKingdomTreasury reads the kingdom coin total and
 * five resource amounts, and each resource it keeps becomes a pooled KingdomTreasuryItemRenderer
 * row stored in _itemDict. The two record buttons pass the matching log list to
 * KingdomTreasuryRecordPopup, and ClearData returns every row to the pool before a rebuild and
 * when the popup hides.
 */
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class KingdomTreasuryPopup : Popup {
    public UILabel kingdomSilverAmount;
    public UITexture kingdomTreasuryFrame;
    public UIScrollView scrollView;
    public UIGrid grid;
    public GameObject itemPrefab;
    public GameObject itemRoot;
    /// <summary>
    /// Only set in OnShow, so it keeps the previous showing's data when the passed parameter is not
    /// a Parameter.
    /// </summary>
    private Hashtable _kingdomTreasuryData;
    /// <summary>
    /// Keys run 0..n-1 in creation order, and ClearData walks this to give rows back to the pool.
    /// </summary>
    private Dictionary<int, KingdomTreasuryItemRenderer> _itemDict = new Dictionary<int, KingdomTreasuryItemRenderer>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public class Parameter : PopupParameter {
        public Hashtable kingdomTreasuryData;
    }
    
    public override void OnShow(UIControler.UIParameter orgParam) {
        base.OnShow(orgParam);
        
        Parameter param = orgParam as Parameter;
        if(param != null) {
            _kingdomTreasuryData = param.kingdomTreasuryData;
        }

        // Must come before ShowKingdomTreasury, because CreateItemRenderer takes its rows from
        // this pool.
        _itemPool.Initialize(itemPrefab, itemRoot);
        
        ShowKingdomTreasury();
    }

    public override void OnHide(UIControler.UIParameter orgParam) {
        base.OnHide(orgParam);
        
        ClearData();
    }

    public void OnCloseBtnPressed() {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnViewAllotBtnPressed() {
        // A missing key or a value that is not an ArrayList passes null, and the record popup then
        // shows its no-record node.
        UIManager.inst.OpenPopup("Wonder/KingdomTreasuryRecordPopup", new KingdomTreasuryRecordPopup.Parameter() {
            recordType = "assign_log",
            recordData = _kingdomTreasuryData != null ? _kingdomTreasuryData["assign_log"] as ArrayList : null
        });
    }

    public void OnViewTollageBtnPressed() {
        // Works like the distribution button but passes the tax_log list.
        UIManager.inst.OpenPopup("Wonder/KingdomTreasuryRecordPopup", new KingdomTreasuryRecordPopup.Parameter() {
            recordType = "tax_log",
            recordData = _kingdomTreasuryData != null ? _kingdomTreasuryData["tax_log"] as ArrayList : null
        });
    }

    private void ShowKingdomTreasury() {
        BuilderFactory.Instance.HandyBuild(kingdomTreasuryFrame, "Texture/GUI_Textures/treasury_top_banner", null);

        // Rows from an earlier build are released first, so repeated calls do not stack rows.
        ClearData();

        // Stays 0 when no treasury data was passed, and the label is still set from it.
        long kingdomSilver = 0;
        if (_kingdomTreasuryData != null) {
            DB.DatabaseTools.UpdateData(_kingdomTreasuryData, "kingdom_coin", ref kingdomSilver);
            Hashtable resData = _kingdomTreasuryData["resource"] as Hashtable;
            long foodRes = 0;
            long woodRes = 0;
            long oreRes = 0;
            long silverRes = 0;
            long steelRes = 0;
            if (resData != null) {
                DB.DatabaseTools.UpdateData(resData, "food", ref foodRes);
                DB.DatabaseTools.UpdateData(resData, "wood", ref woodRes);
                DB.DatabaseTools.UpdateData(resData, "ore", ref oreRes);
                DB.DatabaseTools.UpdateData(resData, "silver", ref silverRes);
                DB.DatabaseTools.UpdateData(resData, "steel", ref steelRes);
            }
            
            Dictionary<string, long> resDic = new Dictionary<string, long>();
            resDic.Add("food", foodRes);
            resDic.Add("wood", woodRes);
            resDic.Add("ore", oreRes);
            resDic.Add("silver", silverRes);
            resDic.Add("steel", steelRes);
            
            int index = 0;
            foreach(string key in resDic.Keys) {
                // Zero amounts still get a row and only negative values are skipped, so food 1200
                // with wood -1 gives a food row of 1200 and no wood row.
                if(resDic[key] >= 0) {
                    KingdomTreasuryItemRenderer renderer = CreateItemRenderer(key, resDic[key]);
                    _itemDict.Add(index++, renderer);
                }
            }
        }
        
        kingdomSilverAmount.text = Utils.FormatThousands(kingdomSilver.ToString());

        Reposition();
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

    private void Reposition() {
        grid.repositionNow = true;
        grid.Reposition();
        scrollView.ResetPosition();
        // Turning the scroll view off and on makes Unity run its components' disable and enable
        // handlers after the grid and scroll position have been reset.
        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    /// <summary>
    /// Rows are parented under the grid so that Reposition lays them out, and the prefab must carry
    /// a KingdomTreasuryItemRenderer.
    /// </summary>
    private KingdomTreasuryItemRenderer CreateItemRenderer(string resType, long resAmount) {
        GameObject item = _itemPool.AddChild(grid.gameObject);
        item.SetActive(true);

        KingdomTreasuryItemRenderer itemRenderer = item.GetComponent<KingdomTreasuryItemRenderer>();
        itemRenderer.SetData(resType, resAmount);
        return itemRenderer;
    }
}
