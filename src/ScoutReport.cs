/*
 * Defines the data classes that a scout report's JSON body maps onto. Its helpers turn the raw
 * string dictionaries into display data for ItemInfo and DefendInfo widgets. Resource entries
 * become item entries, and boosts become percentage bars under a single "boost" group. Troops and
 * traps become bars grouped by the unit type read from the unit statistics config.
 */
using System.Collections.Generic;
using DB;
using static Logger;
using UnityEngine;
using I2.Loc;

public class ScoutReport
{
    public ScoutReportContent body;
}

public class ScoutReportContent
{
    public string k;
    public string x;
    public string y;
    public string user_name;
    public string acronym;
    public string portrait;
    public string icon;
    public int lord_title;
    public string power;
    public Dictionary<string, string> resource;
    public Dictionary<string, DefendTroopDetail> troops;
    public Dictionary<string, string> battle_boost;

    /// <summary>
    /// Appends one entry per resource. The value becomes the name and the key plus "_icon" becomes
    /// the icon, so key "wood" gives "wood_icon". A null resource map adds nothing.
    /// </summary>
    public void SummarizeResourceReward(ref List<ItemInfo.Data> res)
    {
		if (resource == null)
		{
			return;
		}
        foreach (var kv in resource)
        {
            var pfInfo = new ItemInfo.Data();
            pfInfo.name = kv.Value;
            pfInfo.icon = kv.Key + "_icon";
            res.Add(pfInfo);
        }
    }

    public void SummarizeDefendBoost(ref DefendInfo.Data did)
    {
        // battle_boost is read without a null check; the dialog only calls this when it is
        // non-null. An empty map leaves did.tier untouched.
        if (battle_boost.Count != 0U)
        {
            did.tier = new Dictionary<string, List<ScoutBar.Data>>();
            var bfBs = new List<ScoutBar.Data>();
            did.tier.Add("boost", bfBs);
            foreach (var kv in battle_boost)
            {
                var bf = new ScoutBar.Data();
                var propertyId = DBManager.inst.DB_Local_Benefit.GetLongID(kv.Key);
                var property = ConfigManager.inst.DB_Properties[propertyId];
                if (property != null)
                {
                    bf.icon = "Texture/Benefits/" + ConfigManager.inst.DB_Properties[propertyId].Image;
                    bf.name = ConfigManager.inst.DB_Properties[propertyId].Name;
                    // The value is parsed with the invariant culture and scaled to a percentage,
                    // so "0.5" becomes "+50%".
                    bf.count = "+" + System.Single.Parse(kv.Value, System.Globalization.CultureInfo.InvariantCulture) * 100f + "%";
                    did.tier["boost"].Add(bf);
                }
                else
                {
                    // A boost whose property lookup returns null is logged and left out of the
                    // group.
                    Debug.LogWarning("wrong boost~~~ " + propertyId);
                }
            }
        }
    }
}

public class DefendTroopDetail
{
    public string amount;
    public Dictionary<string, string> type;
    public Dictionary<string, string> tier;

    public void 
        SummarizeDefendTrap
        (
        ref DefendInfo.Data did)
    {
        // The amount string is parsed into did.amount.
        DatabaseTools.UpdateData(amount, ref did.amount);
        if (tier != null)
        {
            // A fresh tier dictionary replaces any existing one. Units sharing a type from the
            // config land in one list, in the tier map's iteration order.
            did.tier = new Dictionary<string, List<ScoutBar.Data>>();
            foreach (var kv in tier)
            {
                var ud = ConfigManager.inst.DB_Unit_Statistics.GetData(kv.Key);
                var type = ud.Type;
                var data = new ScoutBar.Data();
                data.icon = ud.Troop_ICON;
                data.name = ScriptLocalization.Get(ud.Troop_Name_LOC_ID, true);
                // The count keeps the raw value string as sent.
                data.count = kv.Value.ToString();

                if (did.tier.ContainsKey(type))
                {
                    did.tier[type].Add(data);
                }
                else
                {
                    var bars = new List<ScoutBar.Data>();
                    bars.Add(data);
                    did.tier.Add(type, bars);
                }
            }
        }
    }

    /// <summary>
    /// Uses the same tier grouping as SummarizeDefendTrap, and also hands the type dictionary to
    /// did.type when it is present.
    /// </summary>
    public void SummarizeDefendTroop(ref DefendInfo.Data did)
    {
        DatabaseTools.UpdateData(amount, ref did.amount);
        if (type != null)
        {
            did.type = type;
        }

        if (tier != null)
        {
            did.tier = new Dictionary<string, List<ScoutBar.Data>>();
            foreach (var kv in tier)
            {
                var ud = ConfigManager.inst.DB_Unit_Statistics.GetData(kv.Key);
                var type = ud.Type;
                var data = new ScoutBar.Data();
                data.icon = ud.Troop_ICON;
                data.name = ScriptLocalization.Get(ud.Troop_Name_LOC_ID, true);
                data.count = kv.Value.ToString();

                if (did.tier.ContainsKey(type))
                {
                    did.tier[type].Add(data);
                }
                else
                {
                    var bars = new List<ScoutBar.Data>();
                    bars.Add(data);
                    did.tier.Add(type, bars);
                }
            }
        }
    }

    public void SummarizeDefendReinforcement(ref DefendInfo.Data did)
    {
        // Reinforcements use the troop format, so they reuse SummarizeDefendTroop unchanged.
        SummarizeDefendTroop(ref did);
    }
}
