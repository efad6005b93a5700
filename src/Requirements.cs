using System.Collections.Generic;

/// <summary>
/// A requirement column: what must be reached first, as internal ids with a value each (for a
/// building row the value is its level, for a talent or skill its level or count). The cell is an
/// object keyed by the internal ids, for example {"10003": 5}.
/// </summary>
public class Requirements : ICustomParse
{
    public class RequireValuePair
    {
        public long internalID;
        public int value;
    }

    /// <summary>
    /// Values by internal id (as text), in ascending id order.
    /// </summary>
    public Dictionary<string, int> requires = new Dictionary<string, int>();

    public void Parse(object content)
    {
        requires.Clear();
        foreach (KeyValuePair<string, object> entry in Reward.CellEntries(content))
        {
            if (!requires.ContainsKey(entry.Key))
            {
                requires.Add(entry.Key, (int)ConfigParse.ToLong(entry.Value));
            }
        }
    }

    /// <summary>
    /// The requirements whose id is a row of the building table, in ascending id order.
    /// </summary>
    public List<RequireValuePair> RequireBuildings()
    {
        List<RequireValuePair> list = new List<RequireValuePair>();
        ConfigBuilding buildings = ConfigManager.inst.DB_Building;
        foreach (KeyValuePair<string, int> entry in requires)
        {
            long internalID = ConfigParse.ToLong(entry.Key);
            if (buildings != null && buildings.GetData(internalID) != null)
            {
                RequireValuePair pair = new RequireValuePair();
                pair.internalID = internalID;
                pair.value = entry.Value;
                list.Add(pair);
            }
        }
        return list;
    }
}
