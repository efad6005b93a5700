using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// Summary page for a war report: resource change, troops lost on each side and reward items.
/// </summary>
public class WarReportTroopsPage : MonoBehaviour, WarReportDetailPage.IReportSubPage
{
    /// <summary>
    /// For the new war report
    /// </summary>
    public TroopsPagePlayerInfo playerData;       // ui for display lord portrait, stats and army troops lost
    public TroopsPagePlayerInfo opponentData;       // ui for display lord portrait, stats and army troops lost

    // Resource loss / gain ui
    public UIPanel panel;
    public UIScrollView scrollView;
    public UILabel oreLoss;
    public UILabel woodLoss;
    public UILabel foodLoss;
    public UILabel silverLoss;
    public UILabel oreGain;
    public UILabel woodGain;
    public UILabel foodGain;
    public UILabel silverGain;

    public UITable resourceTable;   // container table for Equipment achievements
    public WarReportResItem itemTemplate; // template for equipment items

    // data
    Hashtable _data;
    bool _isAttacker = false;

    readonly List<GameObject> _warReportItems = new List<GameObject>();

    /// <summary>
    /// Both sides are read straight from the report, so "attacker" and "defender" blocks are
    /// required.
    /// </summary>
    private Hashtable _attackerData { get { return this._data["attacker"] as Hashtable; } }
    private Hashtable _defenderData { get { return this._data["defender"] as Hashtable; } }

    /// <summary>
    /// Set the UI with the data block provided
    /// </summary>
    /// <param name="data"></param>
    public void SetData(Hashtable data)
    {
        this._data = data;

        // check if player is attacker
        this._isAttacker = Utils.TryParseLong(this._attackerData, "uid") == PlayerData.inst.uid;

        // Old item rows and both side panels are cleared before anything is rebuilt.
        this.Clear();
        this.playerData.Clear();
        this.opponentData.Clear();

        this.ProcessResourceData(data);

        // NEW METHOD    
        if (this._isAttacker)
        {
            this.ProcessTroopData(this._attackerData, this.playerData);
            this.ProcessTroopData(this._defenderData, this.opponentData);
        }
        else
        {
            this.ProcessTroopData(this._defenderData, this.playerData);
            this.ProcessTroopData(this._attackerData, this.opponentData);
        }

        this.playerData.SetPlayerInfo(data, this._isAttacker);
        this.opponentData.SetPlayerInfo(data, !this._isAttacker);

        this.SetItems(data["rewards"] as Hashtable);
        // /NEW METHOD
    }

    public void Show()
    {
        gameObject.SetActive(true);
        scrollView.ResetPosition();
        panel.alpha = 1f;
    }

    public void Hide()
    {
        panel.alpha = 0.01f;
    }

    /// <summary>
    /// Parse the Equipment datablock and add to the list of pickups.
    /// </summary>
    /// <param name="itemList"></param>
    public void SetItems(Hashtable itemList)
    {
        // A report without "rewards" keeps the item rows that are already present.
        if (itemList == null)
            return;

        // Rows from a previous report are removed before the new ones are added.
        for (int i = 0; i < _warReportItems.Count; i++)
            GameObject.Destroy(this._warReportItems[i]);

        this._warReportItems.Clear();
        this._warReportItems.TrimExcess();

        foreach (DictionaryEntry kvp in itemList)
        {
            GameObject itemGo = NGUITools.AddChild(resourceTable.gameObject, itemTemplate.gameObject);
            if (itemGo != null)
            {
                WarReportResItem item = itemGo.GetComponent<WarReportResItem>();
                item.SetItem(kvp.Key.ToString(), kvp.Value.ToString());
                itemGo.SetActive(true);

                this._warReportItems.Add(itemGo);
            }
        }

        gameObject.SetActive(true);
        // Ask the table to lay out the new rows on its next update.
        resourceTable.repositionNow = true;
    }

    private void Clear()
    {
        foreach (var g in this._warReportItems)
            GameObject.Destroy(g);

        this._warReportItems.Clear();
    }

    #region NEW LOGIC
    /// <summary>
    /// update the top panel of the UI with the correct resource changes
    /// </summary>
    private void ProcessResourceData(Hashtable dataBlock)
    {
        // A missing "resources" block is shown as no change.
        Hashtable resourceTable = dataBlock["resources"] as Hashtable;

        if (resourceTable == null)
        {
            SetResourceData(0, 0, 0, 0);
            return;
        }

        // for now, we inverse the table if the player is defending
        int oreChange;
        // A value that is not an int leaves that change at 0; a missing key throws, because
        // ToString is called on null.
        int.TryParse(resourceTable["ore"].ToString(), out oreChange);
        int woodChange;
        int.TryParse(resourceTable["wood"].ToString(), out woodChange);
        int foodChange;
        int.TryParse(resourceTable["food"].ToString(), out foodChange);
        int silverChange;
        int.TryParse(resourceTable["silver"].ToString(), out silverChange);

        if (this._isAttacker)
        {
            SetResourceData(oreChange, woodChange, foodChange, silverChange);
        }
        else
        {
            SetResourceData(
                -1 * oreChange,
                -1 * woodChange,
                -1 * foodChange,
                -1 * silverChange
                );
        }
    }

    /// <summary>
    /// Set the resource-related UI elements.  Either 'gain' or 'loss' labels will be shown
    /// </summary>
    /// <param name="oreChange"></param>
    /// <param name="woodChange"></param>
    /// <param name="foodChange"></param>
    /// <param name="silverChange"></param>
    private void SetResourceData(int oreChange, int woodChange, int foodChange, int silverChange)
    {
        // Ore
        var changeString = string.Format(oreChange.ToString());        
        this.oreGain.text = this.oreLoss.text = changeString;
        this.oreGain.gameObject.SetActive(oreChange >= 0);
        this.oreLoss.gameObject.SetActive(oreChange < 0);

        // Wood
        changeString = string.Format(woodChange.ToString());
        this.woodGain.text = this.woodLoss.text = changeString;
        this.woodGain.gameObject.SetActive(woodChange >= 0);
        this.woodLoss.gameObject.SetActive(woodChange < 0);

        //Food
        changeString = string.Format(foodChange.ToString());
        this.foodGain.text = this.foodLoss.text = changeString;
        this.foodGain.gameObject.SetActive(foodChange >= 0);
        this.foodLoss.gameObject.SetActive(foodChange < 0);

        //Silver
        changeString = string.Format(silverChange.ToString());
        this.silverGain.text = this.silverLoss.text = changeString;
        this.silverGain.gameObject.SetActive(silverChange >= 0);
        this.silverLoss.gameObject.SetActive(silverChange < 0);
    }

    /// <summary>
    /// Show the list of troops involved in the battle and their losses
    /// </summary>
    /// <param name="dataBlock"></param>
    private void ProcessTroopData(Hashtable dataBlock, TroopsPagePlayerInfo targetUI)
    {
        targetUI.Clear();

        Hashtable startTroops = dataBlock["start_troops"] as Hashtable;
        Hashtable endTroops = dataBlock["end_troops"] as Hashtable;

        // Each troop type maps to (count at start, count lost). For example, start 1000 and end
        // 750 gives (1000, 250).
        Dictionary<TroopInfo, KeyValuePair<long, long>> troopPairDict = new Dictionary<TroopInfo, KeyValuePair<long, long>>();

        if (startTroops != null)
        {
            foreach (var key in startTroops.Keys)
            {
                TroopInfo info = TroopInfoManager.Instance.GetTroopInfo(key.ToString());
                long startCount = Utils.TryParseLong(startTroops, key);
                // A troop type missing from "end_troops" counts as fully lost.
                long endCount = 0;

                if (endTroops != null && endTroops.ContainsKey(key))
                    endCount = Utils.TryParseLong(endTroops, key);

                // Dictionary.Add throws if two keys resolve to the same TroopInfo.
                troopPairDict.Add(info, new KeyValuePair<long, long>(startCount, startCount - endCount));
            }
        }

        targetUI.SetTroopData(troopPairDict);
    }
    #endregion
}
