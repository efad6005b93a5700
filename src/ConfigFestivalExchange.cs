/*
 * Loads festival exchange settings, chiefly the cost of each refresh, keyed by string ID and by
 * long internal id. BuildDB parses the rows through a ConfigParse instance held by the object. It
 * then packs each row's ten refresh cost columns into that row's refreshCosts array, which
 * GetCostByRefreshCount reads. Clear sets both dictionaries to null, so BuildDB must run again
 * before either GetData overload is used.
 */
using DB;
using System.Collections;
using System.Collections.Generic;

public class FestivalExchangeInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "item_cost_id")]
    public long itemCostId;

    [Config(Name = "item_cost_rate")]
    public int itemCostRate;

    [Config(Name = "free_refresh")]
    public int freeRefresh;

    /// <summary>
    /// Column numbering starts at 1 while field and array numbering start at 0, so refresh_cost_1
    /// lands in refreshCost0 and in refreshCosts[0].
    /// </summary>
    [Config(Name = "refresh_cost_1")]
    public int refreshCost0;

    [Config(Name = "refresh_cost_2")]
    public int refreshCost1;

    [Config(Name = "refresh_cost_3")]
    public int refreshCost2;

    [Config(Name = "refresh_cost_4")]
    public int refreshCost3;

    [Config(Name = "refresh_cost_5")]
    public int refreshCost4;

    [Config(Name = "refresh_cost_6")]
    public int refreshCost5;

    [Config(Name = "refresh_cost_7")]
    public int refreshCost6;

    [Config(Name = "refresh_cost_8")]
    public int refreshCost7;

    [Config(Name = "refresh_cost_9")]
    public int refreshCost8;

    [Config(Name = "refresh_cost_10")]
    public int refreshCost9;

    public int[] refreshCosts;

    [Config(Name = "refresh_cd")]
    public int refreshCd;

    [Config(Name = "reward_slot_number")]
    public int rewardSlotNumber;

    /// <summary>
    /// With freeRefresh 2, counts 0 and 1 cost 0, count 2 costs refreshCosts[0], and count 11 costs
    /// refreshCosts[9]. Count 12 or more keeps returning refreshCost9, the last column.
    /// refreshCosts is null until BuildDB fills it, and in that case the cost is 0.
    /// </summary>
    public int GetCostByRefreshCount(long count)
    {
        if (count < freeRefresh) return 0;

        if (refreshCosts != null)
        {
            if (count < freeRefresh + refreshCosts.Length)
            {
                return refreshCosts[(int)(count - freeRefresh)];
            }
            return refreshCost9;
        }
        else
        {
            return 0;
        }

    }
}

public class ConfigFestivalExchange
{
    private Dictionary<long, FestivalExchangeInfo> dicByUniqueId;

    public Dictionary<string, FestivalExchangeInfo> datas;

    ConfigParse parse = new ConfigParse();

    public ConfigFestivalExchange()
    {

    }

    public void BuildDB(object res)
    {
        parse.Parse<FestivalExchangeInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);

        // Walks the internal-id dictionary rather than datas. Each row in it gets its own new
        // ten-slot array, replacing any earlier one.
        Dictionary<long, FestivalExchangeInfo>.Enumerator ano = dicByUniqueId.GetEnumerator();
        while (ano.MoveNext())
        {
            FestivalExchangeInfo info = ano.Current.Value;
            info.refreshCosts = new int[10];
            info.refreshCosts[0] = info.refreshCost0;
            info.refreshCosts[1] = info.refreshCost1;
            info.refreshCosts[2] = info.refreshCost2;
            info.refreshCosts[3] = info.refreshCost3;
            info.refreshCosts[4] = info.refreshCost4;
            info.refreshCosts[5] = info.refreshCost5;
            info.refreshCosts[6] = info.refreshCost6;
            info.refreshCosts[7] = info.refreshCost7;
            info.refreshCosts[8] = info.refreshCost8;
            info.refreshCosts[9] = info.refreshCost9;
        }
    }

    public FestivalExchangeInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    public FestivalExchangeInfo GetData(long internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public void Clear()
    {
        datas = null;
        dicByUniqueId = null;
    }
}
