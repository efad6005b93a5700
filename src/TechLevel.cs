/*
 * Wraps one level's config record, exposes its fields read-only, and adds a mutable research state
 * plus start and end times. The PlayerHas* properties check the level against live game state:
 * required tech ranks through ResearchManager, building levels through CityManager, and the
 * player's city resources against costs adjusted by BenefitCost. PlayerHasPrereqs combines these
 * checks with the Available state. Instances sort by level through CompareTo.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using DB;

/// <summary>
/// research/technology level instance
/// </summary>
public class TechLevel : IComparable<TechLevel>
{
    /// <summary>
    /// current valid state
    /// </summary>
    public enum ResearchState
    {
        Available,
        InProgress,
        Completed,
    }

    /// <summary>
    /// config data for tech level
    /// </summary>
    readonly TechLevelData _techLevel;

    public long InternalID
    {
        get { return _techLevel.InternalID; }
    }

    public string ID
    {
        get { return _techLevel.ID; }
    }

    public string Desc
    {
        get { return _techLevel.Description; }
    }
    
    /// <summary>
    /// refer to the tech instance
    /// </summary>
    public Tech Tech 
    {
        // Looked up in the tech config on every access, using the record's tech internal id;
        // nothing is cached.
        get { return ConfigManager.inst.DB_Techs[_techLevel.TechInternalID]; }
    }

    /// <summary>
    /// The level of the TechLevel
    /// </summary>
    public int Level
    {
        get { return _techLevel.TechLevel; }
    }

    public int Time
    {
        get { return _techLevel.Duration; }
    }

    public int Power
    {
        get { return _techLevel.Power; }
    }

    /// <summary>
    /// Requirements of level of the tech
    /// </summary>
    public List<int> RequiredTechs
    {
        get { return _techLevel.RequiredTechLevels; }
    }

    /// <summary>
    /// Requirements of level of the building
    /// </summary>
    public List<int> RequiredBuildings
    {
        get { return _techLevel.RequiredBuildingLevels; }
    }

    /// <summary>
    /// upgraded level effects
    /// </summary>
    public List<Effect> Effects
    {
        get { return _techLevel.Effects; }
    }

    /// <summary>
    /// research cost
    /// </summary>
    public List<KeyValuePair<CityResourceInfo.ResourceType, int>> Costs
    {
        get { return _techLevel.Costs; }
    }

    /// <summary>
    /// name of the techLevel
    /// </summary>
    public string Name
    {
        get { return _techLevel.Name; }
    }

    public string NameKey
    {
        get { return _techLevel.NameLocKey; }
    }

    /// <summary>
    /// Orders by level alone, so levels of different techs with the same level compare as equal; a
    /// null other throws.
    /// </summary>
    public int CompareTo(TechLevel other)
    {
        return Level.CompareTo(other.Level);
    }

    /// <summary>
    /// valid state
    /// </summary>
    ResearchState _state;

    public ResearchState State
    {
        get { return _state; }
        set { SetState(value);} 
    }

    /// <summary>
    /// Only stores the value; no event or other state change goes with it.
    /// </summary>
    public void SetState(ResearchState state)
    {
        if (_state != state)
        {
            _state = state;
        }
    }

    /// <summary>
    /// is it available to start research now
    /// </summary>
    public bool IsAvailable
    {
        get { return State == ResearchState.Available; }
    }

    /// <summary>
    /// If the research is in progress?
    /// </summary>
    public bool IsInProgress
    {
        get { return State == ResearchState.InProgress; }
    }

    /// <summary>
    /// If the research is completed ?
    /// </summary>
    public bool IsCompleted
    {
        get { return State == ResearchState.Completed; }
    }

    /// <summary>
    /// A required id is checked only if ResearchManager contains it. The player's rank in that id's
    /// tech must then reach the id's level; for example, a requirement at level 3 fails while the
    /// rank is 2. Ids that ResearchManager does not know are skipped and count as met, and an empty
    /// list gives true.
    /// </summary>
    public bool PlayerHasReqTechLevels
    {
        get
        {
            for (int index = 0; index < RequiredTechs.Count; ++index)
            {
                if (ResearchManager.inst.Contains(RequiredTechs[index])
                    && ResearchManager.inst.Rank(ResearchManager.inst.GetTechLevel(RequiredTechs[index]).Tech) 
                    < ResearchManager.inst.GetTechLevel(RequiredTechs[index]).Level)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Each required id resolves to a building config that gives a type and a level. The check
    /// fails as soon as CityManager counts zero buildings of that type over that level, and an
    /// empty list gives true.
    /// </summary>
    public bool PlayerHasReqBuildingLevel
    {
        get
        {
            for (int index = 0; index < RequiredBuildings.Count; ++index)
            {
                BuildingInfo info = ConfigManager.inst.DB_Building.GetData(RequiredBuildings[index]);
                if (CityManager.inst.GetBuildingCountOverLevel(info.Building_Lvl, info.Type) == 0)//check the whole city bulding , if any building's Building_Lvl > input level
                {
                    return false;
                }
            }
            return true;
        }
    }

    public bool PlayerHasReqCosts
    {
        get
        {
            // Reads resources from the city whose uid matches the current player's uid.
            var city = DBManager.inst.DB_City.GetByUid(PlayerData.inst.uid);
            for(int i = 0; i < Costs.Count; ++i)
            {
                // The current amount is cast to int and compared with the adjusted cost one
                // resource at a time; the first shortfall returns false.
                int curResource = (int)city.resources.GetCurrentResource(Costs[i].Key);
                if (curResource < BenefitCost(Costs[i].Key, Costs[i].Value))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Determines whether player has all prereqs.
    /// </summary>
    public bool PlayerHasPrereqs
    {
        get
        {
            // The && operators short-circuit left to right, so the cost, building and tech lookups
            // run only for Available levels.
            return IsAvailable && PlayerHasReqCosts && PlayerHasReqBuildingLevel && PlayerHasReqTechLevels;
        }
    }

    /// <summary>
    /// For food, wood, ore and silver, the base value goes through the matching benefit
    /// calculation, is floored at 0 and is then truncated. For example, a result of -5.0 becomes 0
    /// and 12.7 becomes 12. Any other type returns the base value truncated, without adjustment.
    /// </summary>
    public int BenefitCost(CityResourceInfo.ResourceType type, double baseValue)
    {
        switch (type)
        {
            case CityResourceInfo.ResourceType.FOOD:
                return (int)Mathf.Max(0.0f, ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)baseValue, "calc_research_food_cost"));
            case CityResourceInfo.ResourceType.WOOD:
                return (int)Mathf.Max(0.0f, ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)baseValue, "calc_research_wood_cost"));
            case CityResourceInfo.ResourceType.ORE:
                return (int)Mathf.Max(0.0f, ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)baseValue, "calc_research_ore_cost"));
            case CityResourceInfo.ResourceType.SILVER:
                return (int)Mathf.Max(0.0f, ConfigManager.inst.DB_BenefitCalc.GetFinalData((float)baseValue, "calc_research_silver_cost"));
            default:
                return (int)baseValue;
        }
    }
    /// <summary>
    /// Start and end times of the research; this class stores them but never reads or sets them.
    /// </summary>
    public double ResearchStart;
    public double ResearchEnd;

    /// <summary>
    /// The record is kept by reference and every config property reads from it, so it must not be
    /// null.
    /// </summary>
    public TechLevel(TechLevelData techLevelData)
    {
        _techLevel = techLevelData;
    }
}
