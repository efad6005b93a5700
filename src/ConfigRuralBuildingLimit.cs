/*
 * Maps each stronghold level to its row of per-building-type caps and answers how many buildings
 * of a type the player may own at their current highest stronghold level.
 */
using System.Collections.Generic;
using System.Collections;

public class ConfigRuralBuildingLimit
{
	private Dictionary<int, ConfigRuralBuildingLimitInfo> levelLimitMap = new Dictionary<int, ConfigRuralBuildingLimitInfo>();
	private ConfigParse parse = new ConfigParse();

	public ConfigRuralBuildingLimit() { }

	public void BuildDB(object res)
	{
		parse.Parse<ConfigRuralBuildingLimitInfo, int>(res as Hashtable, "strongHoldLevel", out levelLimitMap);
		// BuildLimitDic must run once per row here, because GetBuildingLimit reads only limitDic
		// and never the raw fields.
		foreach(KeyValuePair<int, ConfigRuralBuildingLimitInfo> kvp in levelLimitMap)
		{
			kvp.Value.BuildLimitDic();
		}
	}

	public int GetBuildingLimit(string buildingType)
	{
		int strongHoldLevel = CityManager.inst.GetHighestBuildingLevelFor("stronghold");
		// A row must exist for the current stronghold level, since the dictionary indexer throws
		// KeyNotFoundException otherwise.
		ConfigRuralBuildingLimitInfo limitInfo = levelLimitMap[strongHoldLevel];
		if (limitInfo.limitDic.ContainsKey(buildingType))
		{
			return limitInfo.limitDic[buildingType];
		}
		// Types with no column in the table, for example anything other than the six fixed keys,
		// default to a cap of 1.
		return 1;
	}

	//清除
	public void Clear()
	{
		if(levelLimitMap != null)
		{
			levelLimitMap.Clear();
		}
	}
}
