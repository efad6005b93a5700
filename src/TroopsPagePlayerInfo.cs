/*
 * Fills the troops page for one side of a battle: player and alliance details, one label plus one
 * horizontal troop list per troop name, and a progress bar of losses. SetTroopData first calls
 * Clear, which returns every earlier clone to PrefabManagerEx and restores its template name. It
 * then groups the units by name and spawns the entries into the UITable. Each list reports through
 * OnTablePositioned, and the table is repositioned only once all lists say they are positioned.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class TroopsPagePlayerInfo : MonoBehaviour
{
    public UIProgressBar troopProgress;
    public UITable troopTable;
    public UILabel labelAlliance;
    public UILabel labelName;
    public UILabel cityName;
    public UISprite spritePlayerPortrait;

    public UILabel currentPower;
    public UILabel labelK;
    public UILabel labelX;
    public UILabel labelY;
    public GameObject allianceDataContainer;

    public UILabel troopTypeLabelTemplate;
    public HorizontalTroopList troopInfoTableTemplate;

    /// <summary>
    /// Template names cached in Start; Clear gives them back to the clones, which were renamed to
    /// letters while in use.
    /// </summary>
    private string _troopTableEntryName;
    private string _troopLabelEntryName;
    private List<HorizontalTroopList> _troopTableEntries = new List<HorizontalTroopList>();
    private List<UILabel> _troopLabelEntries = new List<UILabel>();

    /// <summary>
    /// Next single-letter name for a spawned table child, reset to 'a' by Clear.
    /// </summary>
    private char _currentChar = 'a';

    public void Start()
    {
        _troopTableEntryName = troopInfoTableTemplate.gameObject.name;
        _troopLabelEntryName = troopTypeLabelTemplate.gameObject.name;
    }

    /// <summary>
    /// In each value, Key is the unit's total count and Value its lost count. Units that share the
    /// same m_Name go into one group and one list.
    /// </summary>
    public void SetTroopData(Dictionary<TroopInfo, KeyValuePair<long, long>> unitMap)
    {
        Clear();
        long totalCount = 0;
        long lostCount = 0;
        Dictionary<string, List<KeyValuePair<TroopInfo, KeyValuePair<long, long>>>> troopClassifyMap =
            new Dictionary<string, List<KeyValuePair<TroopInfo, KeyValuePair<long, long>>>>();

        foreach (KeyValuePair<TroopInfo, KeyValuePair<long, long>> pair in unitMap)
        {
            TroopInfo key = pair.Key;
            if (!troopClassifyMap.ContainsKey(key.m_Name))
            {
                troopClassifyMap.Add(key.m_Name, new List<KeyValuePair<TroopInfo, KeyValuePair<long, long>>>());
            }
            troopClassifyMap[key.m_Name].Add(pair);
        }

        foreach (string troopName in troopClassifyMap.Keys)
        {
            GameObject troopLabelObj = PrefabManagerEx.Instance.Spawn(troopTypeLabelTemplate.gameObject, troopTable.gameObject.transform);
            UILabel troopLabel = troopLabelObj.GetComponent<UILabel>();
            troopLabel.text = ScriptLocalization.Get(troopName);
            // Each label and its list take consecutive letters, a label then its list, so children
            // get increasing names in creation order.
            troopLabelObj.name = _currentChar.ToString();
            _currentChar++;
            troopLabelObj.SetActive(true);
            _troopLabelEntries.Add(troopLabel);

            GameObject troopTableObj = PrefabManagerEx.Instance.Spawn(troopInfoTableTemplate.gameObject, troopTable.gameObject.transform);
            HorizontalTroopList troopList = troopTableObj.GetComponent<HorizontalTroopList>();
            troopTableObj.name = _currentChar.ToString();
            _currentChar++;
            troopTableObj.SetActive(true);
            // The handler unsubscribes itself on the first report, so each list is counted once
            // per SetTroopData.
            troopList.OnTablePositioned += OnTablePositioned;
            troopList.SetData(troopClassifyMap[troopName]);
            _troopTableEntries.Add(troopList);
        }

        foreach (TroopInfo troopInfo in unitMap.Keys)
        {
            long totalTroopCnt = unitMap[troopInfo].Key;
            totalCount += totalTroopCnt;
            long lostTroopCnt = unitMap[troopInfo].Value;
            lostCount += lostTroopCnt;
        }

        // The bar shows the lost share: 250 lost of 1000 gives 0.25. No troops, or all troops
        // lost, shows a full bar.
        if (totalCount == 0)
        {
            this.troopProgress.value = 1;
        }
        else if (lostCount == totalCount)
        {
            this.troopProgress.value = 1;
        }
        else if (totalCount - lostCount == 0)
        {
            this.troopProgress.value = 0;
        }
        else
        {
            this.troopProgress.value = lostCount / (float)totalCount;
        }
    }

    /// <summary>
    /// A null table leaves the panel unchanged. The attacker or defender sub-table it picks must be
    /// present, since SetPlayerData reads it without a null check.
    /// </summary>
    public void SetPlayerInfo(Hashtable ht, bool isAttacker)
    {
        if (null == ht)
            return;
        SetPlayerData(isAttacker ? ht["attacker"] as Hashtable : ht["defender"] as Hashtable);

        Coordinate c;
        if (isAttacker)
        {
            c = new Coordinate(1, 100, 100);
        }
        else
        {
            c = new Coordinate(1, 101, 100);
        }

        labelK.text = c.K.ToString();
        labelX.text = c.X.ToString();
        labelY.text = c.Y.ToString();
    }

    public void Clear()
    {
        _currentChar = 'a';

        foreach (HorizontalTroopList troopTable in _troopTableEntries)
        {
            troopTable.Clear();
            var go = troopTable.gameObject;
            go.SetActive(false);
            go.name = _troopTableEntryName;
            PrefabManagerEx.Instance.Destroy(go);
        }
        _troopTableEntries.Clear();

        foreach (UILabel troopLabel in _troopLabelEntries)
        {
            var go = troopLabel.gameObject;
            go.SetActive(false);
            go.name = _troopLabelEntryName;
            PrefabManagerEx.Instance.Destroy(go);
        }
        _troopLabelEntries.Clear();
    }


    private void SetPlayerData(Hashtable hashtable)
    {
        // A missing name falls back to the localized "Monster".
        labelName.text = hashtable.ContainsKey("name") ? hashtable["name"].ToString() : ScriptLocalization.Get("Monster");
        if (hashtable.ContainsKey("end_power"))
        {
            long endPower = Utils.TryParseLong(hashtable, "end_power");
            currentPower.text = endPower.ToString();
            currentPower.gameObject.SetActive(true);
        }
        else
        {
            currentPower.gameObject.SetActive(false);
        }

        if (hashtable.ContainsKey("city_name"))
        {
            cityName.text = hashtable["city_name"] as string;
            cityName.gameObject.SetActive(true);
        }
        else
        {
            cityName.gameObject.SetActive(false);
        }

        // A missing or non-Hashtable alliance entry hides the alliance container; otherwise the
        // label reads "(acronym) full name".
        Hashtable allyHashtable = hashtable["alliance"] as Hashtable;
        if (null != allyHashtable)
        {
            string allianceFullName = allyHashtable["name"] as string; 
            labelAlliance.text = string.Format("({0}) {1}", allyHashtable["acronym"], allianceFullName);
            allianceDataContainer.SetActive(true);
            allianceDataContainer.SetActive(true);
        }
        else
        {
            allianceDataContainer.SetActive(false);
        }
    }

    private void OnTablePositioned(HorizontalTroopList obj)
    {
        obj.OnTablePositioned -= OnTablePositioned;
        bool allPositioned = true;
        foreach (HorizontalTroopList table in _troopTableEntries)
        {
            allPositioned &= table.positioned;
        }
        // Stays false until every list built in SetTroopData has positioned itself.
        troopTable.repositionNow = allPositioned;
    }
}
