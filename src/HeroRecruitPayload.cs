using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The results of a hero summon reply ("Legend:templeSummon", "Legend:openHeroCard"): a list of
/// results, a table holding the list under "rewards", or a single result table.
/// </summary>
public class HeroRecruitPayload
{
    private List<HeroRecruitPayloadData> _payloads = new List<HeroRecruitPayloadData>();

    public void Initialize(object data)
    {
        _payloads.Clear();
        ArrayList list = data as ArrayList;
        Hashtable table = data as Hashtable;
        if (list == null && table != null)
            list = table["rewards"] as ArrayList;
        if (list != null)
        {
            foreach (object entry in list)
                Add(entry);
        }
        else if (table != null)
        {
            Add(table);
        }
    }

    private void Add(object entry)
    {
        HeroRecruitPayloadData payload = new HeroRecruitPayloadData();
        if (payload.Decode(entry))
            _payloads.Add(payload);
    }

    public List<HeroRecruitPayloadData> GetPayloadData()
    {
        return _payloads;
    }
}
