/*
 * Describes one side's leader in a battle report: identity, map coordinates, dragon, legends,
 * rewards and boost values. Its helpers format the name and position and build display lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;

public class TroopLeader
{
    public string k = null;
    public string x = null;
    public string y = null;
    public string uid = null;
    public string alliance_id = null;
    public string name = null;
    public string acronym = null;
    public string portrait = null;
    public string icon = null;
    public int lord_title = 0;
    public Hashtable dragon = null;
    public List<Hashtable> legends = null;
    public Dictionary<string, string> rewards = null;
    public Dictionary<string, string> boosts_detail = null;
    public int kingdom_coin = 0;
    public int world_id = 0;
    public int dragon_skill_aoe_killed = 0;
    public long incr_peace_shield_cd_time = -2L;
    public string fullname
    {
        get
        {
            // An acronym "ABC" with the name "Lord" gives "(ABC)Lord"; a null acronym gives the
            // bare name.
            if (acronym != null)
                return "(" + acronym + ")" + name;
            return name;
        }
    }
    public string site
    {
        get
        {
            // Example: k "12", x "300" and y "45" give "K: 12 X: 300 Y: 45".
            return "K: " + k + " X: " + x + " Y: " + y;
        }
    }
    /// <summary>
    /// A null argument keeps the current legends. Otherwise the list is reused or created, then
    /// refilled with only the entries whose "uid" matches this leader's uid.
    /// </summary>
    public void SetLegend(List<Hashtable> _legends)
    {
        if (_legends == null) return;
        if (legends != null) legends.Clear();
        else legends = new List<Hashtable>();
        foreach (Hashtable legend in _legends)
        {
            if (legend["uid"].ToString() == uid.ToString())
            {
                legends.Add(legend);
            }
        }
    }
    /// <summary>
    /// Maps each boost id to its long config id, reads the property definition, and adds its name,
    /// value, priority and percent flag; unknown ids are logged and skipped. A null boosts_detail
    /// returns before Clear, which leaves the caller's list as it was.
    /// </summary>
    public void SummarizeBoostDetail(ref List<BoostInfo.Data> boostdetail)
    {
        if (boosts_detail == null) return;
        boostdetail.Clear();
        foreach (string boostID in boosts_detail.Keys)
        {
            BoostInfo.Data info = new BoostInfo.Data();
            string boostConfigID = DBManager.inst.DB_Local_Benefit.GetLongID(boostID);
            PropertyDefinition def = ConfigManager.inst.DB_Properties[boostConfigID];
            if (def != null)
            {
                info.name = def.Name;
                // The invariant culture makes "1.5" parse the same way under any device locale.
                info.enhance = float.Parse(boosts_detail[boostID], System.Globalization.CultureInfo.InvariantCulture);
                info.pri = def.Priority;
                info.ispercent = def.Format == PropertyDefinition.FormatType.Percent;
                boostdetail.Add(info);
            }
            else
            {
                UnityEngine.Debug.LogWarning("wrong boost~~~ " + boostConfigID);
            }
        }
        // Ascending by pri, so the lowest comes first.
        boostdetail.Sort((BoostInfo.Data b1, BoostInfo.Data b2) => { return b1.pri - b2.pri; });
    }
};
