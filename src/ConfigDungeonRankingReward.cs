/*
 * Loads dungeon ranking reward rows, with Rewards marked for custom parsing as a Reward. BuildDB
 * keeps the rows both in lookup dictionaries and in a list ordered by ranking. BuildDB must run
 * before either Get, because neither checks its dictionary for null.
 */
using Config;
using System;
using System.Collections;
using System.Collections.Generic;

public class DungeonRankingRewardInfo
{
	public long   internalId = 0;//缩小运行时同一引擎计算出来的

	[Config(Name="id")]
	public string id;

	[Config(Name="ranking")]
	public int ranking;

	[Config(Name="Rewards" , CustomParse=true, CustomType=typeof(Reward))]
	public Reward Rewards;


}

public class ConfigDungeonRankingReward
{
	private Dictionary<string,DungeonRankingRewardInfo> datas;
	private Dictionary<long,DungeonRankingRewardInfo> dicByUniqueId;

  private List<DungeonRankingRewardInfo> dungeonRankingRewardInfoList = new List<DungeonRankingRewardInfo>();

	/// <param name="res">hashtable</param>
	public void BuildDB(object res)
	{
		ConfigParse parse = new ConfigParse();
		parse.Parse<DungeonRankingRewardInfo,string>(res as Hashtable,"id", out datas , out dicByUniqueId);


		// Rows that are null or have an empty id stay in the dictionaries but are left out of the
		// list.
		var item = datas.Values;
		var vator = item.GetEnumerator();
		while (vator.MoveNext())
		{
			if (vator.Current == null) continue;

			if (!string.IsNullOrEmpty(vator.Current.id))
			{
				dungeonRankingRewardInfoList.Add(vator.Current);
			}
		}

		// Sorts by ascending ranking, e.g. rankings 3, 1, 2 become 1, 2, 3. List.Sort is not
		// stable, so rows with equal ranking may end up in any order.
		dungeonRankingRewardInfoList.Sort((DungeonRankingRewardInfo x, DungeonRankingRewardInfo y)=>
		{
                 return x.ranking.CompareTo(y.ranking);
		});



  }

  public List<DungeonRankingRewardInfo> GetDungeonRankingRewardInfoList()
  {
      // Returns the cached list itself, so a change one caller makes to it is seen by later
      // callers.
      return dungeonRankingRewardInfoList;
	}




	public DungeonRankingRewardInfo Get(long interalId)
	{
		
		if(dicByUniqueId.ContainsKey(interalId))
		{
			return dicByUniqueId[interalId];
		}
		
		return null;
	}
	
	public DungeonRankingRewardInfo Get(string id)
	{
		if(datas.ContainsKey(id))
		{
			return datas[id];
		}
		
		return null;
	}
	
	

	
}
