/*
 * Holds step reward rows, each tied to a sub-activity and a stronghold level and listing three
 * steps of required score, item and amount. ConfigActivityReward loads them with ConfigParse and
 * builds two indexes once from the internalId table: one by sub-activity id and one by the ID
 * column. Unlike GetData, both indexes throw on a missing key. GetCurrentStepReward resolves the
 * sub-activity through ConfigManager.inst.DB_ActivityMainSub and scans for the row at a given
 * stronghold level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ActivityRewardInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "activity_id")]
    public long ActivityMainSubInfo_ID;
    // 所在城堡的等级
    [Config(Name = "stronghold_lv")]
    public int StrongholdLev;

	[Config(Name="step_req_value_1")]
	public int RequireScore_1;
	
    [Config(Name = "step_reward_1")]
    public long ItemRewardID_1;

    [Config(Name = "step_reward_value_1")]
    public int ItemRewardValue_1;

	[Config(Name="step_req_value_2")]
	public int RequireScore_2;
	
    [Config(Name = "step_reward_2")]
    public long ItemRewardID_2;

    [Config(Name = "step_reward_value_2")]
    public int ItemRewardValue_2;

	[Config(Name="step_req_value_3")]
	public int RequireScore_3;
	
    [Config(Name = "step_reward_3")]
    public long ItemRewardID_3;

    [Config(Name = "step_reward_value_3")]
    public int ItemRewardValue_3;
}

public class ConfigActivityReward
{

    private Dictionary<string, ActivityRewardInfo> datas = null;
    private Dictionary<long, ActivityRewardInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        parse.Parse<ActivityRewardInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    public ActivityRewardInfo GetData(long id)
    {

        if (dicByUniqueId.ContainsKey(id))
        {
			ActivityRewardInfo temp = dicByUniqueId[id];
            return temp;
        }
        return null;
    }


    public ActivityRewardInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    private Dictionary<long, ActivityRewardInfo> dicByMainInternalID;
    /// <summary>
    /// Index built once by sub-event id; when several rows share a sub-event, for example one per
    /// stronghold level, the last one read is kept. An unknown id throws.
    /// </summary>
    public ActivityRewardInfo GetDataByMainInternalID(long internalID)
    {
        if (dicByMainInternalID == null)
        {
            dicByMainInternalID = new Dictionary<long, ActivityRewardInfo>();
            foreach (var item in dicByUniqueId)
            {
                dicByMainInternalID[item.Value.ActivityMainSubInfo_ID] = item.Value;
            }
        }

        return dicByMainInternalID[internalID];
    }


    /// <summary>
    /// Returns the first row whose sub-activity matches the row found for id and whose
    /// StrongholdLev equals lev exactly, or null if none does. The id must exist in the
    /// sub-activity table, because that row is used without a null check.
    /// </summary>
    public ActivityRewardInfo GetCurrentStepReward(long id, long lev)
    {
        ActivityMainSubInfo mainInfo = ConfigManager.inst.DB_ActivityMainSub.GetData(id);
        foreach (ActivityRewardInfo item in dicByUniqueId.Values)
        {
            if (item == null)
                continue;
            if (item.ActivityMainSubInfo_ID == mainInfo.internalId && item.StrongholdLev == lev)
            {
                return item;
            }

        }

        return null;
    }

    private Dictionary<string, ActivityRewardInfo> rewardInfoMap;
    /// <summary>
    /// Builds an index keyed by the ID column on the first call. Dictionary.Add throws if two rows
    /// share an ID, and an unknown id throws KeyNotFoundException.
    /// </summary>
    public ActivityRewardInfo GetDataByID(string id)
    {
        if (rewardInfoMap == null)
        {
            rewardInfoMap = new Dictionary<string, ActivityRewardInfo>();
            foreach (var item in dicByUniqueId)
            {
                rewardInfoMap.Add(item.Value.ID, item.Value);
            }
        }
        return rewardInfoMap[id];
    }
}
