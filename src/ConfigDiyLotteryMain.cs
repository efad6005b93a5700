/*
 * Loads lottery entries, each naming a group and rank, a custom-parsed Reward and a weight, and
 * indexes them by id and by internal id. BuildDB fills both dictionaries through ConfigParse and
 * collects the non-null rows with a non-empty id into a list. The Get overloads read the
 * dictionaries, so BuildDB has to run first.
 */
using System.Collections;
using System.Collections.Generic;


public class DiyLotteryMainInfo
{
	public long internalId;
	
	[Config(Name = "id")]
	public string id;
	[Config(Name = "group")]
	public int group;
	[Config(Name = "rank")]
	public int rank;
	[Config(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
	public Reward rewards;
	[Config(Name = "weight")]
	public int weight;	
}

public class ConfigDiyLotteryMain
{
    private Dictionary<string, DiyLotteryMainInfo> _datas;
    private Dictionary<long, DiyLotteryMainInfo> _dicByUniqueId;
    private List<DiyLotteryMainInfo> _diyLotteryMainInfoList = new List<DiyLotteryMainInfo>();

    public void BuildDB(object res)
    {
        var parse = new ConfigParse();
        parse.Parse<DiyLotteryMainInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        foreach (var item in _datas.Values)
        {
            if (item == null)
                continue;

            if (!string.IsNullOrEmpty(item.id))
                _diyLotteryMainInfoList.Add(item);
        }
    }

    public DiyLotteryMainInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];
        return null;
    }

    /// <summary>
    /// Returns null when id is absent; a null id makes ContainsKey throw ArgumentNullException.
    /// </summary>
    public DiyLotteryMainInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        return null;
    }
}
