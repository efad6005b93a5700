/*
 * Maps payment-level rows (id, level and pay_id) by id and by internal id, and answers level
 * queries. Every reader checks its index for null, so calls before BuildDB or after Clear yield
 * null, 0 or an empty list instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class IAPPaymentLevelInfoNew
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "payment_level")]
    public long payment_level;

    [Config(Name = "pay_id")]
    public string pay_id;
}

public class ConfigIAP_PaymentLevelNew
{
    private Dictionary<string, IAPPaymentLevelInfoNew> m_DataByID; 
    private Dictionary<long, IAPPaymentLevelInfoNew> m_DataByInternalID;

    public void BuildDB(object result)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<IAPPaymentLevelInfoNew, string>(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
    }

    public IAPPaymentLevelInfoNew Get(string id)
    {
        IAPPaymentLevelInfoNew info = null;
        if (m_DataByID != null)
        {
            m_DataByID.TryGetValue(id, out info);
        }
        return info;
    }

    public IAPPaymentLevelInfoNew Get(long internalID)
    {
        IAPPaymentLevelInfoNew info = null;
        if (m_DataByInternalID != null)
        {
            m_DataByInternalID.TryGetValue(internalID, out info);
        }
        return info;
    }

    /// <summary>
    /// An unknown id returns 0, so level 0 also stands for not found.
    /// </summary>
    public long GetLevel(string id)
    {
        var v = Get(id);
        if (v != null)
        {
            return  v.payment_level;
        }
        return 0;
    }

    public long GetLevel(long internalID)
    {
        var v = Get(internalID);
        if (v != null)
        {
            return v.payment_level;
        }
        return 0;
    }

    /// <summary>
    /// Ids come out in dictionary enumeration order, not sorted.
    /// </summary>
    public List<string> GetIds()
    {
        List<string> ids = new List<string>();

        if (m_DataByID != null)
        {
            foreach (var v in m_DataByID.Keys)
            {
                ids.Add(v);
            }
        }

        return ids;
    }

	/// <summary>
	/// Collects the pay_id of each row at the given level. The list is empty when no row matches.
	/// </summary>
	public List<string> GetPayIdsFromPaymentLevel(long paymentLevel)
	{
		List<string> pays = new List<string>();
		if (m_DataByInternalID != null) 
		{
			foreach (var v in this.m_DataByInternalID) 
			{
				if (v.Value.payment_level == paymentLevel) 
				{
					pays.Add (v.Value.pay_id);
				}
			}
		}
		return pays;
	}

	/// <summary>
	/// Returns distinct levels in ascending order. The Contains check scans the list for each row,
	/// so rows at levels 3, 1 and 3 give [1, 3].
	/// </summary>
	public List<long> GetPaymentLevels()
	{
		List<long> levels = new List<long>();
		if (m_DataByInternalID != null) {
			foreach (var v in this.m_DataByInternalID) 
			{
				if (!levels.Contains (v.Value.payment_level)) {
					levels.Add (v.Value.payment_level);
				}
			}
		}
		levels.Sort ();
		return levels;
	}

    public void Clear()
    {
        m_DataByID = null;
        m_DataByInternalID = null;
    }
}
