/*
 * Describes dragon-knight items and loads them into two lookup tables. Each DragonKnightItemInfo
 * builds its icon path and localized name from its own fields. LocDesc pulls a live attribute from
 * the knight's runtime data and substitutes it into the description text. ConfigDragonKnightItem
 * fills its dictionaries in BuildDB; Clear drops them to null, so BuildDB must run again before
 * the next Get.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class DragonKnightItemInfo
{
    private static readonly Dictionary<string, string> Type2Calc = new Dictionary<string, string>{
	{ "stamina", "calc_dragon_knight_addition_stamina_effect"},
	{ "health", "calc_dragon_knight_addition_health_effect"},
	{ "mana", "calc_dragon_knight_addition_mana_effect"},
    };
	
	public long internalId;
	
	[Config(Name = "id")]
	public string id;
	[Config(Name = "effect")]
	public string effect;
	[Config(Name = "count_base")]
	public int count_base;
	[Config(Name = "effect_base")]
	public int effect_base;
	[Config(Name = "icon")]
	public string icon;
    [Config(Name = "name")]
    public string name;
    [Config(Name = "description")]
    public string description;
	
    public string ImagePath
    {
        get
        {
            return string.Format("Texture/ItemIcons/{0}",icon);
        }
    }
    public string LocName
    {
        get
        {
            return Utils.XLAT(name);
        }
    }
    public string LocDesc
    {
        get
        {
            Dictionary<string, string> ld = new Dictionary<string, string>();

            // StaminaEff is also the fallback: an effect other than stamina, health or mana leaves
            // it unchanged.
            DB.DragonKnightAttibute.Type t = DB.DragonKnightAttibute.Type.StaminaEff;
            switch (effect)
            {
                case "stamina":
                    t = DB.DragonKnightAttibute.Type.StaminaEff;
                    break;
                case "health":
                    t = DB.DragonKnightAttibute.Type.HPEff;
                    break;
                case "mana":
                    t = DB.DragonKnightAttibute.Type.MPEff;
                    break;
            }

            // Reads the runtime knight record stored under key 0, not a value from this row.
            DB.DragonKnightData dkdata = DB.DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
 
            int attr = dkdata.GetAttibute(t);
           
            // The attribute fills the placeholder named "1" in the localized description; for
            // example, an attribute of 120 puts "120" into the text.
            ld["1"] = attr.ToString();
            return ScriptLocalization.GetWithPara(description, ld, true);
        }
    }
}

public class ConfigDragonKnightItem {
    Dictionary<string, DragonKnightItemInfo> _dataById;
    Dictionary<long, DragonKnightItemInfo> _dataByInternalId;

    public void BuildDB(object res)
    {
        ConfigParse parser = new ConfigParse();
        parser.Parse<DragonKnightItemInfo, string>(res as Hashtable, "id", out _dataById, out _dataByInternalId);
    }

    /// <summary>
    /// TryGetValue leaves d null when the key is missing, so an unknown id yields null.
    /// </summary>
    public DragonKnightItemInfo Get(long internalId)
    {
        DragonKnightItemInfo d;
        _dataByInternalId.TryGetValue(internalId, out d);
        return d;
    }

    public DragonKnightItemInfo Get(string id)
    {
        DragonKnightItemInfo d;
        _dataById.TryGetValue(id, out d);
        return d;
    }

    public void Clear()
    {
        if (_dataById != null)
        {
            _dataById.Clear();
            _dataById = null;
        }

        if (_dataByInternalId != null)
        {
            _dataByInternalId.Clear();
            _dataByInternalId = null;
        }
    }
}
