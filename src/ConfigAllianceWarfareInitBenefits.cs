/*
 * Parses the alliance warfare initial benefit rows. GetInitBenefit returns a single row and logs
 * an error when there are none; GetData looks a row up by internal id. Clear nulls both
 * dictionaries.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// <Benefit>
/// <id>global_init_benefit</id>
/// <Benefits key="blue_senior_1">1,2,2,3</Benefits>
/// </Benefit>
/// </summary>
public class AllianceWarfareInitBenefit
{
    public long internalId;

    [ConfigAttribute(Name="id")]
    public string ID;
    [ConfigAttribute(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits benefits;
}

public class ConfigAllianceWarfareInitBenefit
{
    private Dictionary<string, AllianceWarfareInitBenefit> datas;
    private Dictionary<long, AllianceWarfareInitBenefit> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        parse.Parse<AllianceWarfareInitBenefit, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    /// <summary>
    /// Returns whichever row dictionary enumeration yields first; with several rows, the choice
    /// does not depend on id order.
    /// </summary>
    public AllianceWarfareInitBenefit GetInitBenefit()
    {
        var enumerator = datas.GetEnumerator();
        if (enumerator.MoveNext())
        {
            return enumerator.Current.Value;
        }
        Logger.Error("Alliance Warfare Init Benefit Config Data Error");
        return null;
    }

    public AllianceWarfareInitBenefit GetData(long internalID)
    {
        AllianceWarfareInitBenefit data = null;
        // TryGetValue leaves data null on a miss.
        dicByUniqueId.TryGetValue(internalID, out data);
        return data;
    }

    public void Clear()
    {
        if(datas != null)
        {
            datas.Clear();
            datas = null;
        }

        if(dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }
}
