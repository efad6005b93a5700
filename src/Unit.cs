/*
 * A group of units of one class, with a count and a statistics definition, mapped onto city
 * garrison counters and gathering capacity. Constructors either classify a given definition by
 * substrings of its ID or look a definition up by class and level or by ID. EnterCity and
 * LeaveCity add or subtract the count through UpdateGarrison. GatherCapacity multiplies the count
 * by a hero-adjusted per-unit load.
 */
using System;

using UnityEngine;

// Instantiates and tracks a group of units of the same type
public class Unit
{
	private string				_class;		// class type of the units in this group
	private int					_count;     // number of units in this troop of a certain type
    private Unit_StatisticsInfo _definition; // the unit definition for this troop.

	public	Unit(Unit_StatisticsInfo unitDef, int count) 
	{
		// Order matters: the first three defense IDs also contain infantry, cavalry or ranged, so
		// defense_vsinfantry_t1 must be caught before the infantry check. An ID that matches none
		// of the checks leaves _class null.
		if(unitDef.ID.Contains("defense_vsinfantry"))
		{
			_class = "defense_vsinfantry";
		}
		else if(unitDef.ID.Contains("defense_vscavalry"))
		{
			_class = "defense_vscavalry";
		}
		else if(unitDef.ID.Contains("defense_vsranged"))
		{
			_class = "defense_vsranged";
		}
		else if(unitDef.ID.Contains("defense_vsartilleryclose"))
		{
			_class = "defense_vsartilleryclose";
		}
		else if(unitDef.ID.Contains("infantry"))
		{
			_class = "infantry";
		}
		else if(unitDef.ID.Contains("cavalry"))
		{
			_class = "cavalry";
		}
		else if(unitDef.ID.Contains("ranged"))
		{
			_class = "ranged";
		}
		else if(unitDef.ID.Contains("mage"))
		{
			_class = "mage";
		}
		else if(unitDef.ID.Contains("siege"))
		{
			_class = "siege";
		}
		else if(unitDef.ID.Contains("hero"))
		{
			_class = "hero";
		}
		else if(unitDef.ID.Contains("boss"))
		{
			_class = "boss";
		}
		
		_count      =   count;  
		_definition =   unitDef;
	}
	
	//constructor
	public  Unit(string className, int level, int count)
	{
		_class      = className;
		_count      = count;    
        // Definition is looked up by class name and level, such as ("cavalry", 10) as the opening
        // cinematic uses.
        _definition = ConfigManager.inst.DB_Unit_Statistics.GetData(_class, level);
	} 
	
	public	Unit(string id, int count) 
		: this(ConfigManager.inst.DB_Unit_Statistics.GetData(id), count)
	{		
	}

	public string Class
	{
		get { return _class; }
	}
	
	public Unit_StatisticsInfo Definition
	{
		get { return _definition; }
	}

    public int Count
    {
        get { return _count; }      // number of units in this troop of a certain type
        set { this._count = value; }    
    }
	
	// City interaction:
	//   add the units to the home city garrison	
	public void EnterCity()
	{
		UpdateGarrison(_count);
	}
	
	//   remove the units from the home city garrison	
	public void LeaveCity()
	{
		UpdateGarrison(-_count);
	}
	
	/// <summary>
	/// Only basic definitions change the garrison, and each maps to its class's _t1 counter
	/// whatever tier its ID names. A basic cavalry_t5 with amount -100 lowers cavalry_t1 by 100.
	/// Other types, or IDs matching no class, change nothing.
	/// </summary>
	public void UpdateGarrison(int amount)
	{
		if(_definition.Type.Equals("basic"))
		{
			if(_definition.ID.Contains("infantry"))
			{
				GameEngine.Instance.PlayerData.CityData.OffsetTroopTypeCount("infantry_t1", amount);	
			}
			else if(_definition.ID.Contains("cavalry"))	
			{
				GameEngine.Instance.PlayerData.CityData.OffsetTroopTypeCount("cavalry_t1", amount);
			}
			else if(_definition.ID.Contains("ranged"))	
			{
				GameEngine.Instance.PlayerData.CityData.OffsetTroopTypeCount("ranged_t1", amount);
			}
			else if(_definition.ID.Contains("mage"))		
			{
				GameEngine.Instance.PlayerData.CityData.OffsetTroopTypeCount("mage_t1", amount);
			}			
			else if(_definition.ID.Contains("siege"))	
			{
				GameEngine.Instance.PlayerData.CityData.OffsetTroopTypeCount("siege_t1", amount);
			}
		}
	}
	
	// Resource command center:
	public int GatherCapacity(int heroID = 0)
	{
        return GatherCapacity(_definition, _count, heroID);
	}

    /// <summary>
    /// Per-unit GatherCapacity goes through Property.EffectiveValue with the class's load property;
    /// mage uses ARTYCLOSE_LOAD and siege uses ARTYFAR_LOAD. The result is multiplied by the count
    /// and truncated, so 100 units at 2.5 give 250. A null, non-basic or unmatched definition gives
    /// 0.
    /// </summary>
    public static int GatherCapacity(Unit_StatisticsInfo unitDef, int unitCount, int heroID)
    {
        if (unitDef != null && unitDef.Type.Equals("basic"))
        {
            if(unitDef.ID.Contains("infantry"))
            {
                return (int)(unitCount * Property.EffectiveValue(unitDef.GatherCapacity, Property.INFANTRY_LOAD, heroID, Effect.ConditionType.all));
            }                        
            else if (unitDef.ID.Contains("cavalry"))
            {
                return (int)(unitCount * Property.EffectiveValue(unitDef.GatherCapacity, Property.CAVALRY_LOAD, heroID, Effect.ConditionType.all));
            }
            else if (unitDef.ID.Contains("ranged"))
            {
                return (int)(unitCount * Property.EffectiveValue(unitDef.GatherCapacity, Property.RANGED_LOAD, heroID, Effect.ConditionType.all));
            }
            else if (unitDef.ID.Contains("mage"))
            {
                return (int)(unitCount * Property.EffectiveValue(unitDef.GatherCapacity, Property.ARTYCLOSE_LOAD, heroID, Effect.ConditionType.all));
            }
            else if (unitDef.ID.Contains("siege"))
            {
                return (int)(unitCount * Property.EffectiveValue(unitDef.GatherCapacity, Property.ARTYFAR_LOAD, heroID, Effect.ConditionType.all));
            }
        }
        
        return 0;
    }
}
