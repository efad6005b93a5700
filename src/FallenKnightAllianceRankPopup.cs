/*
 * Builds the alliance rank history popup. On show, it prepares the row pool, reads the knight
 * data's "alliance_history" list, and turns each entry key into a timestamp paired with its parsed
 * rank list. It sorts these pairs newest first and creates one pooled row per pair, or shows the
 * no-rank tip when there is no history. On hide, and before each rebuild, the rows are deactivated
 * and released back to the pool.
 */
using UI;
using UnityEngine;
using System.Collections;
using DB;
using System.Collections.Generic;

public class FallenKnightAllianceRankPopup : Popup
{
    // UI
    public UIScrollView scrollView;

    public UITable table;

    public GameObject itemPrefab;

    public GameObject itemRoot;

    public UILabel noRankTipInfo;

    /// <summary>
    /// Keys join the time string with a running counter, so two entries with time 500 become "5000"
    /// and "5001".
    /// </summary>
    private Dictionary<string, FallenKnightRankListItemRenderer> itemDict = new Dictionary<string, FallenKnightRankListItemRenderer>();

    // Pool
    private GameObjectPool itemPool = new GameObjectPool();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        this.itemPool.Initialize(this.itemPrefab, this.itemRoot);
        ShowRankInfoList();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearData();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    private void ShowRankInfoList() {
        ClearData();
        ArrayList historyList = new ArrayList();
        Hashtable hash = ActivityManager.Intance.knightData.history;
        int i = 0;
        List<KeyValuePair<int, ArrayList>> rankArray = new List<KeyValuePair<int, ArrayList>>();
        // The history is parsed only when the hashtable has entries. Otherwise historyList stays
        // the empty list created above, and the no-rank tip is shown.
        if (hash != null && hash.Count > 0 )
        {
            DatabaseTools.CheckAndParseOrgData(hash["alliance_history"], out historyList);
        }
        if (historyList != null && historyList.Count > 0 )
        {
            foreach (object entry in historyList)
            {
                Hashtable itemTable = entry as Hashtable;
                if (itemTable != null)
                {
                    foreach (object key in itemTable.Keys)
                    {
                        string rankTime = key.ToString();
                        ArrayList rankList = new ArrayList();
                        int time = 0;
                        // If the key does not parse, time stays 0, so the entry sorts after any
                        // positive time.
                        int.TryParse(rankTime, out time);
                        DatabaseTools.CheckAndParseOrgData(itemTable[rankTime], out rankList);
                        if (rankList!=null)
                        {
                            rankArray.Add(new KeyValuePair<int, ArrayList>(time, rankList));
                        }
                    }
                }
            }
            // Sorted by descending time, so the most recent history is listed first.
            rankArray.Sort(SortByRankTime);
            for (int i1 = 0; i1 < rankArray.Count; i1++)
            {
                // Every row is created with rank type 0.
                FallenKnightRankListItemRenderer itemRenderer = CreateItemRenderer(0, rankArray[i1].Value, rankArray[i1].Key.ToString());
                itemDict.Add(rankArray[i1].Key.ToString() + i++, itemRenderer);
            }
        }
        else
        {
            noRankTipInfo.gameObject.SetActive(true);
        }

        Reposition();

    }

    private FallenKnightRankListItemRenderer CreateItemRenderer(int type, ArrayList rankList,string rankTime)
    {
        GameObject newItem = this.itemPool.AddChild(this.table.gameObject);
        newItem.gameObject.SetActive(true);
        FallenKnightRankListItemRenderer itemRenderer = newItem.GetComponent<FallenKnightRankListItemRenderer>();
        itemRenderer.SetData(type, rankList, rankTime);
        return itemRenderer;
    }

    private void ClearData()
    {
        foreach (KeyValuePair<string, FallenKnightRankListItemRenderer> dic in itemDict)
        {
            GameObject go = dic.Value.gameObject;
            go.SetActive(false);
            // Each row is deactivated and handed back to the pool before the dictionary and the
            // pool are cleared.
            this.itemPool.Release(go);
        }
        itemDict.Clear();
        this.itemPool.Clear();
    }

    private void Reposition()
    {
        this.table.repositionNow = true;
        this.table.Reposition();

        this.scrollView.ResetPosition();
        this.scrollView.gameObject.SetActive(false);
        this.scrollView.gameObject.SetActive(true);
    }

    /// <summary>
    /// Puts the larger key first. For keys 300 and 200 it returns -1, so 300 comes before 200.
    /// </summary>
    int SortByRankTime(KeyValuePair<int, ArrayList> x, KeyValuePair<int, ArrayList> y)
    {
        if (x.Key>y.Key)
        {
            return -1;
        }
        if (x.Key == y.Key)
        {
            return 0;
        }
        return 1;
    }

}
