/*
 * Loads skill-stage rows holding each stage's maximum level and indexes them by id and by internal
 * id. BuildDB also copies the non-null rows with a non-empty id into a list, in dictionary
 * enumeration order and unsorted. The skill code reads the cap through Get(long) to decide
 * mastery.
 */
using System.Collections;
using System.Collections.Generic;

public class DragonKnightSkillStageInfo
{
	public long internalId;
	
	[Config(Name = "id")]
	public string id;
	[Config(Name = "max_level")]
	public int maxLevel;

	
	/// <summary>
	/// Returns the same value as maxLevel; the skill code reads the field directly instead.
	/// </summary>
	public int MaxLevel
	{
		get	{ return maxLevel;}
	}
}

public class ConfigDragonKnightSkillStage {
    private Dictionary<string, DragonKnightSkillStageInfo> datas;
    private Dictionary<long, DragonKnightSkillStageInfo> dicByUniqueId;
    private List<DragonKnightSkillStageInfo> dragonKnightSkillStageInfoList = new List<DragonKnightSkillStageInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<DragonKnightSkillStageInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);

        foreach (var item in datas.Values)
        {
            if (item == null)
                continue;

            if (!string.IsNullOrEmpty(item.id))    
                dragonKnightSkillStageInfoList.Add(item);
        }
    }

    public List<DragonKnightSkillStageInfo> GetDragonKnightSkillStageInfoList()
    {
        return dragonKnightSkillStageInfoList;
    }

    public DragonKnightSkillStageInfo Get(long interalId)
    {
        if (dicByUniqueId.ContainsKey(interalId))
            return dicByUniqueId[interalId];
        return null;
    }

    public DragonKnightSkillStageInfo Get(string id)
    {
        if (datas.ContainsKey(id))
            return datas[id];
        return null;
    }
}
