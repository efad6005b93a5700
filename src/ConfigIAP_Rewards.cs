/*
 * Indexes IAP reward rows by id and by internal id. A row's custom-parsed Reward list can be
 * extended with a lucky archer coin entry taken from the current marksman payload. Lookups need
 * BuildDB first and return null for missing keys.
 */
using System.Collections;
using System.Collections.Generic;

//using for iap only
public class IAPRewardInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards;

	[Config(Name = "lucky_archer_coin")]
	public int lucky_archer_coin;

	/// <summary>
	/// Rewards list。
	/// 幸运射手下,添加点券。
	/// </summary>
	/// <returns>The Rewards list.</returns>
	public List<Reward.RewardsValuePair> GetRewards()
	{
		var rewarddataarray = Rewards.GetRewards ();

		//幸运射手，增加点券。
		if (lucky_archer_coin > 0) 
		{
			// The coin pair is appended only when both the row's count and the payload's PropsId
			// are positive. A count of 50 with a PropsId of 7 appends the pair (7, 50).
			var propsid = MarksmanPayload.Instance.TempMarksmanData.PropsId;
			if (propsid > 0) 
			{
				rewarddataarray.Add (new Reward.RewardsValuePair (propsid, lucky_archer_coin));
			}
		}
		return rewarddataarray;
	}
}

public class ConfigIAP_Rewards
{
    private Dictionary<string, IAPRewardInfo> m_DataByID; //数据字段  
    private Dictionary<long, IAPRewardInfo> m_DataByInternalID;

    public void BuildDB(object data)
    {
        ConfigParse parse = new ConfigParse();
        // The data must be a Hashtable, because the as cast passes any other type to Parse as
        // null.
        parse.Parse<IAPRewardInfo, string>(data as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public IAPRewardInfo Get(string id)
    {
        IAPRewardInfo info;
        m_DataByID.TryGetValue(id, out info);
        return info;
    }

    public IAPRewardInfo Get(long internalId)
    {
        IAPRewardInfo info;
        m_DataByInternalID.TryGetValue(internalId, out info);
        return info;
    }

    public void Clear()
    {
        m_DataByID = null;
        m_DataByInternalID = null;
    }
}
