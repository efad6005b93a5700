/*
 * Holds one lottery-group configuration row per entry and indexes the rows two ways after loading.
 * BuildDB hands the raw table to ConfigParse, which fills a string-keyed dictionary and an
 * internal-id dictionary. It then copies every non-null row whose id is non-empty into a list.
 * BuildDB must run before either Get overload, because both read dictionaries that start out null.
 */
using System.Collections;
using System.Collections.Generic;


public class DiyLotteryGroupInfo
{
	public long internalId;
	
	[Config(Name = "id")]
	public string id;
	[Config(Name = "spend_item")]
	public string spendItem;
	[Config(Name = "rank_1_max")]
	public int rank1Max;
	[Config(Name = "rank_2_max")]
	public int rank2Max;
	[Config(Name = "rank_3_max")]
	public int rank3Max;
	[Config(Name = "spend_number_1")]
	public int spendNumber1;
	[Config(Name = "spend_number_2")]
	public int spendNumber2;
	[Config(Name = "spend_number_3")]
	public int spendNumber3;
	[Config(Name = "spend_number_4")]
	public int spendNumber4;
	[Config(Name = "spend_number_5")]
	public int spendNumber5;
	[Config(Name = "spend_number_6")]
	public int spendNumber6;
	[Config(Name = "spend_number_7")]
	public int spendNumber7;
	[Config(Name = "spend_number_8")]
	public int spendNumber8;
	[Config(Name = "spend_number_9")]
	public int spendNumber9;
	[Config(Name = "get_item_gold")]
	public long getItemGold;
	[Config(Name = "get_item_daily_score")]
	public long getItemDailyScore;	
}

public class ConfigDiyLotteryGroup
{
    private Dictionary<string, DiyLotteryGroupInfo> _datas;
    private Dictionary<long, DiyLotteryGroupInfo> _dicByUniqueId;
    private List<DiyLotteryGroupInfo> _diyLotteryGroupInfoList = new List<DiyLotteryGroupInfo>();

    public void BuildDB(object res)
    {
        var parse = new ConfigParse();
        // res as Hashtable yields null rather than throwing when res is some other type, so what
        // Parse receives may be null.
        parse.Parse<DiyLotteryGroupInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        foreach (var item in _datas.Values)
        {
            if (item == null)
                continue;

            if (!string.IsNullOrEmpty(item.id))
                _diyLotteryGroupInfoList.Add(item);
        }
    }

    /// <summary>
    /// Returns null for an unknown internal id instead of throwing.
    /// </summary>
    public DiyLotteryGroupInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];
        return null;
    }

    public DiyLotteryGroupInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        return null;
    }
}
