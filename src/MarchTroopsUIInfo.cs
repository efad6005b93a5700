/*
 * Fills an icon group with one icon per unit type in a march. Each icon carries a portrait texture
 * path and three texts: the localized unit name, the unit count and the tier as a Roman numeral.
 * Units are ordered highest tier first, and within a tier by ascending Priority. A missing march
 * or troop dictionary gives an empty list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DB;
using I2.Loc;

public class MarchTroopsUIInfo : MonoBehaviour 
{
    /// <summary>
    /// The prefix is joined directly with each unit's Image value to form the texture path.
    /// </summary>
    private const string TEXTURE_PATH_PRE = "Texture/Unit/portrait_unit_";
    public IconGroup skillGroup;

    public void SetData(long march_id)
    {
        skillGroup.CreateIcon(GetSkillIconData(march_id));
    }

    private List<IconData> GetSkillIconData(long march_id)
    {
        List<IconData> dataList = new List<IconData>();
        DB.MarchData data = DBManager.inst.DB_March.Get(march_id);
        Dictionary<Unit_StatisticsInfo, int> dic = new Dictionary<Unit_StatisticsInfo, int>();
        List<Unit_StatisticsInfo> list = new List<Unit_StatisticsInfo>();
        string itemIconImagePath = "";
        string itemText = "";
        string tierText = "";
        
        if (data != null)
        {
            if (data.troopsInfo.troops != null)
            {
                Unit_StatisticsInfo staticData;

                foreach (var key in data.troopsInfo.troops.Keys)
                {
                    staticData = ConfigManager.inst.DB_Unit_Statistics.GetData(key);
                    // The value stored per unit is the Count of that troop entry.
                    dic.Add(staticData, data.troopsInfo.troops[key].Count);
                    list.Add(staticData);
                }
                list.Sort(CompareFun);

                for(int i = 0; i < list.Count; ++i)
                {
                    staticData = list[i];
                    itemIconImagePath = string.Format("{0}{1}", TEXTURE_PATH_PRE, staticData.Image);
                    // The localization key is the unit ID followed by "_name".
                    itemText = ScriptLocalization.Get(string.Format("{0}{1}", staticData.ID, "_name"), true);
                    // Despite its name, this holds the unit count from dic; the tier goes in the
                    // third string.
                    tierText = dic[staticData].ToString();
                    IconData iconData = new IconData(itemIconImagePath, new string[] { itemText, tierText, Utils.GetRomaNumeralsBelowTen(staticData.Troop_Tier) });
                    dataList.Add(iconData);
                }
            }
        }

        return dataList;
    }

    /// <summary>
    /// Sorts by tier descending, then by Priority ascending. Example: tier 3 against tier 1 returns
    /// -1, so the tier 3 unit comes first; two tier 2 units with Priority 1 and 4 keep that order.
    /// </summary>
    private int CompareFun(Unit_StatisticsInfo a, Unit_StatisticsInfo b)
    {
        if(a.Troop_Tier == b.Troop_Tier)
        {
            return a.Priority.CompareTo(b.Priority);
        }
        else if(a.Troop_Tier < b.Troop_Tier)
        {
            return 1;
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Safe to call when no icon group is assigned.
    /// </summary>
    public void Clear()
    {
        if (skillGroup != null)
        {
            skillGroup.Clear();
        }
    }
}
