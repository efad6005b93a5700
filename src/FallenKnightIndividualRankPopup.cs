/*
 * Lists the player's own fallen-knight ranking history as rows in a scrolling table. On each show
 * the rows are rebuilt from the history hashtable held by the activity manager. Each history entry
 * is parsed into a numeric time and a rank list, and the entries are sorted newest first. Each
 * entry then gets a pooled row renderer. Rows are tracked in a dictionary so that ClearData can
 * hand every one back to the pool on hide or before the next rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class FallenKnightIndividualRankPopup : Popup
{
    public UIScrollView scrollView;
    public UITable table;
    public GameObject itemPrefab;
    public GameObject itemRoot;
    public UILabel noRankTipInfo;

    /// <summary>
    /// Live rows, keyed by the entry's time text with a running counter appended. This keeps keys
    /// distinct when two history entries carry the same time.
    /// </summary>
    private Dictionary<string, FallenKnightRankListItemRenderer> itemDict = new Dictionary<string, FallenKnightRankListItemRenderer>();

    private GameObjectPool itemPool = new GameObjectPool();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The pool must be initialised with the prefab and root before ShowRankInfoList draws rows
        // from it.
        itemPool.Initialize(itemPrefab, itemRoot);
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

    private void ShowRankInfoList()
    {
        // Releases rows left from an earlier show, so repeated shows do not stack duplicates.
        ClearData();
        ArrayList l1 = new ArrayList();
        Hashtable ht = ActivityManager.Intance.knightData.history;
        int count = 0;

        List<KeyValuePair<int, ArrayList>> sortList = new List<KeyValuePair<int, ArrayList>>();
        // The server data nests as a list under "user_history". Each list element is a hashtable
        // that maps a time string to an encoded rank list.
        if (ht != null && ht.Count > 0)
        {
            DatabaseTools.CheckAndParseOrgData(ht["user_history"], out l1);
        }
        if (l1 != null && l1.Count > 0)
        {
            foreach (object l2Item in l1)
            {
                Hashtable l2Hashtable = l2Item as Hashtable;
                // Elements that are not hashtables are skipped instead of failing the whole list.
                if (l2Hashtable == null)
                {
                    continue;
                }
                foreach (object keyObj in l2Hashtable.Keys)
                {
                    string key = keyObj.ToString();
                    ArrayList list = new ArrayList();
                    int time = 0;
                    // int.TryParse sets time to 0 when the key is not numeric, so such entries
                    // sort after all positive times.
                    int.TryParse(key, out time);

                    DatabaseTools.CheckAndParseOrgData(l2Hashtable[key], out list);
                    if (list != null)
                    {
                        sortList.Add(new KeyValuePair<int, ArrayList>(time, list));
                    }
                }
            }

            // After sorting, entries with times 30, 50, 50 come out in the order 50, 50, 30.
            sortList.Sort(SortByRankTime);
            for (int i = 0; i < sortList.Count; i++)
            {
                FallenKnightRankListItemRenderer renderer = CreateItemRenderer(1, sortList[i].Value, sortList[i].Key.ToString());
                // With the counter starting at 0, those three entries get the keys "500", "501"
                // and "302".
                itemDict.Add(sortList[i].Key.ToString() + count++, renderer);
            }
        }
        else
        {
            // The empty-state tip is shown only when no history list could be parsed.
            noRankTipInfo.gameObject.SetActive(true);
        }

        Reposition();
    }

    /// <summary>
    /// Takes an object from the pool as a child of the table, activates it, and fills its renderer.
    /// This popup always passes type 1 and the entry's time as text.
    /// </summary>
    private FallenKnightRankListItemRenderer CreateItemRenderer(int type, ArrayList rankList, string rankTime)
    {
        GameObject itemObj = itemPool.AddChild(table.gameObject);
        itemObj.SetActive(true);

        FallenKnightRankListItemRenderer itemRenderer = itemObj.GetComponent<FallenKnightRankListItemRenderer>();
        itemRenderer.SetData(type, rankList, rankTime);
        return itemRenderer;
    }

    private void ClearData()
    {
        foreach (KeyValuePair<string, FallenKnightRankListItemRenderer> item in itemDict)
        {
            GameObject itemObj = item.Value.gameObject;
            itemObj.SetActive(false);
            itemPool.Release(itemObj);
        }
        itemDict.Clear();
        itemPool.Clear();
    }

    private void Reposition()
    {
        // Setting repositionNow and then calling Reposition lays the rows out at once, and
        // ResetPosition scrolls back to the top. Turning the scroll view off and on again re-runs
        // the OnDisable and OnEnable handlers of its components.
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();

        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    /// <summary>
    /// Comparison for List.Sort that orders entries by time, largest first. For a = 30 and b = 50
    /// it returns 1, so 50 is placed before 30.
    /// </summary>
    private int SortByRankTime(KeyValuePair<int, ArrayList> a , KeyValuePair<int, ArrayList> b)
    {
        if (a.Key > b.Key)
        {
            return -1;
        }
        else if (a.Key == b.Key)
        {
            return 0;
        }
        return 1;
    }
}
