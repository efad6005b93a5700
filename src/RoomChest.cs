using System.Collections;

/// <summary>
/// A chest in a dungeon room: its chest row and the item and amount it holds.
/// </summary>
public class RoomChest
{
    public long chestId;
    public long itemId;
    public long itemCount;

    public void Decode(Hashtable source)
    {
        if (source == null)
            return;
        DB.DatabaseTools.UpdateData(source, "chest_id", ref chestId);
        DB.DatabaseTools.UpdateData(source, "item_id", ref itemId);
        DB.DatabaseTools.UpdateData(source, "count", ref itemCount);
    }
}
