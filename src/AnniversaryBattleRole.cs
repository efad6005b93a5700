/*
 * Holds one combatant of the anniversary champion battle and builds the name shown for it. Decode
 * copies a server Hashtable into the public fields, one key at a time. A key that is missing or
 * null leaves its field as it was, so the initial values stay in place until real data arrives.
 * The Name getter later reads uid, acronym, worldId and the private name that Decode stored.
 */
using System.Collections;
using DB;
/// <summary>
/// 周年冠军战斗角色数据
/// </summary>
public class AnniversaryBattleRole
{
    public long uid;
    public long alliance_id;
    public string acronym = string.Empty;
    /// <summary>
    /// Set only by Decode from the "name" key, and null until then; Name reads it raw or through
    /// Utils.XLAT.
    /// </summary>
    private string _name;
    public int portrait;
    public string icon = string.Empty;
    public int lordTitleId;
    /// <summary>
    /// Starts at 1, but a "city_level" value that fails to parse sets it to 0, because TryParse
    /// writes 0 on failure.
    /// </summary>
    public int city_level = 1;
    public int troopCount = 1;
    public int killTroopCount;
    public int troopPower = 1;
	public int symbolCode;
    /// <summary>
    /// Decode never sets this field. Name appends it after ".K" for player uids.
    /// </summary>
    public long worldId;
    
    /// <summary>
    /// Decode replaces this object on every call, so a reference taken before Decode keeps the old
    /// dragon.
    /// </summary>
    public DB.DragonInfo dragon;

    public string Name
    {
        get
        {
            // Uids above 6000000000 are treated as non-player seats, and their name is a
            // localization key.
            if (uid > 6000000000L)
            {
                return Utils.XLAT(_name);
            }
            else
            {
                // Player names get ".K" plus the world id added; when an acronym is present the
                // raw name is used untranslated. For example, "(ABC)Bob.K12".
                string baseName = Utils.XLAT(_name) + ".K" + worldId;
                if (!string.IsNullOrEmpty(acronym))
                {
                    baseName = "(" + acronym + ")" + _name + ".K" + worldId;
                }

                return baseName;
            }
        }
    }
    /// <summary>
    /// 从json解析战斗角色数据
    /// </summary>
    public void Decode(object orgData)
    {
        // Input that is not a Hashtable, including null, leaves every field untouched.
        Hashtable table = orgData as Hashtable;
        if (table != null)
        {
            // A fresh DragonInfo is created on every decode, even when there is no "dragon" key.
            dragon = new DB.DragonInfo();

            string strValue = string.Empty;

            if (table.ContainsKey("uid") && table["uid"] != null)
            {
                strValue = table["uid"].ToString();
                // long.TryParse writes 0 when parsing fails, so a malformed "uid" clears an
                // earlier uid instead of keeping it.
                long.TryParse(strValue, out uid);
            }

            if (table.ContainsKey("alliance_id") && table["alliance_id"] != null)
            {
                strValue = table["alliance_id"].ToString();
                long.TryParse(strValue, out alliance_id);
            }

            if (table.ContainsKey("name") && table["name"] != null)
            {
                _name = table["name"].ToString();
            }

            if (table.ContainsKey("portrait") && table["portrait"] != null)
            {
                strValue = table["portrait"].ToString();
                int.TryParse(strValue, out portrait);
            }

            if (table.ContainsKey("icon") && table["icon"] != null)
            {
                icon = table["icon"].ToString();
            }

            if (table.ContainsKey("lord_title") && table["lord_title"] != null)
            {
                strValue = table["lord_title"].ToString();
                int.TryParse(strValue, out lordTitleId);
            }

            if (table.ContainsKey("city_level") && table["city_level"] != null)
            {
                strValue = table["city_level"].ToString();
                int.TryParse(strValue, out city_level);
            }

            if (table.ContainsKey("start_total_troops") && table["start_total_troops"] != null)
            {
                strValue = table["start_total_troops"].ToString();
                // The server's "start_total_troops" fills troopCount, which otherwise starts at 1.
                int.TryParse(strValue, out troopCount);
            }

            if (table.ContainsKey("kill_total_troops") && table["kill_total_troops"] != null)
            {
                strValue = table["kill_total_troops"].ToString();
                // Kills come from "kill_total_troops" and stay 0 when the key is absent.
                int.TryParse(strValue, out killTroopCount);
            }

            if (table.ContainsKey("acronym") && table["acronym"] != null)
            {
                // A non-empty acronym switches Name to the "(acronym)name.K<world>" form.
                acronym = table["acronym"].ToString();
            }

            if (table.ContainsKey("symbol_code") && table["symbol_code"] != null)
            {
                string temp = table["symbol_code"].ToString();
                int.TryParse(temp, out symbolCode);
            }

            if(table.ContainsKey("dragon") && table["dragon"] != null)
            {
                // Without a "dragon" key, dragon stays the blank instance created at the top of
                // this method.
                dragon.Decode(table["dragon"]);
            }
        }      
    }
}
