using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The loot an auto-clear (raid) left in a dungeon room: item id to amount, taken item by item.
/// </summary>
public class RoomRaidChest
{
    public Dictionary<long, int> reward = new Dictionary<long, int>();

    public void Decode(Hashtable source)
    {
        reward.Clear();
        Hashtable items = source != null ? source["reward"] as Hashtable : null;
        if (items == null)
            return;
        foreach (DictionaryEntry entry in items)
        {
            long itemId;
            int count = 0;
            if (long.TryParse(entry.Key.ToString(), out itemId) && DB.DatabaseTools.UpdateData(entry.Value, ref count) && count > 0)
                reward[itemId] = count;
        }
    }
}
