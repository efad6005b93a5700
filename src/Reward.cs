using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A reward column: item internal ids with their counts. The cell is an object whose keys are the
/// item internal ids and whose values are the counts, for example {"2001": 5, "2002": 1}.
/// </summary>
public class Reward : ICustomParse
{
    public class RewardsValuePair
    {
        public long internalID;
        public int value;

        public RewardsValuePair()
        {
        }

        public RewardsValuePair(long internalID, int value)
        {
            this.internalID = internalID;
            this.value = value;
        }
    }

    /// <summary>
    /// Counts by item internal id (as text), in ascending id order.
    /// </summary>
    public Dictionary<string, int> rewards = new Dictionary<string, int>();

    public void Parse(object content)
    {
        rewards.Clear();
        foreach (KeyValuePair<string, object> entry in CellEntries(content))
        {
            if (!rewards.ContainsKey(entry.Key))
            {
                rewards.Add(entry.Key, (int)ConfigParse.ToLong(entry.Value));
            }
        }
    }

    /// <summary>
    /// A new list of the rewards, in ascending item id order.
    /// </summary>
    public List<RewardsValuePair> GetRewards()
    {
        List<RewardsValuePair> list = new List<RewardsValuePair>();
        foreach (KeyValuePair<string, int> pair in rewards)
        {
            list.Add(new RewardsValuePair(ConfigParse.ToLong(pair.Key), pair.Value));
        }
        return list;
    }

    /// <summary>
    /// The first reward, or null when there is none.
    /// </summary>
    public RewardsValuePair GetRewardsFirst()
    {
        foreach (KeyValuePair<string, int> pair in rewards)
        {
            return new RewardsValuePair(ConfigParse.ToLong(pair.Key), pair.Value);
        }
        return null;
    }

    /// <summary>
    /// The entries of an object cell in ascending key order (numeric keys by value); any other
    /// cell has none.
    /// </summary>
    internal static List<KeyValuePair<string, object>> CellEntries(object content)
    {
        List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();
        Hashtable table = content as Hashtable;
        if (table == null)
        {
            return entries;
        }
        foreach (DictionaryEntry entry in table)
        {
            entries.Add(new KeyValuePair<string, object>(ConfigParse.ToText(entry.Key), entry.Value));
        }
        entries.Sort(CompareKeys);
        return entries;
    }

    private static int CompareKeys(KeyValuePair<string, object> a, KeyValuePair<string, object> b)
    {
        long la, lb;
        bool na = long.TryParse(a.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out la);
        bool nb = long.TryParse(b.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out lb);
        if (na && nb)
        {
            return la.CompareTo(lb);
        }
        if (na != nb)
        {
            return na ? -1 : 1;
        }
        return string.CompareOrdinal(a.Key, b.Key);
    }
}
