using System.Collections;

/// <summary>
/// One result of a hero summon (or an altar / hero card opening): "type" is "hero" (a new hero),
/// "hero_to_chip" (a hero already owned, paid out as its chips), "chip" (hero chips) or "item";
/// with the hero, the item and the amount.
/// </summary>
public class HeroRecruitPayloadData
{
    public string type = string.Empty;
    public long hero_id;
    public long item_id;
    public long num;

    /// <summary>
    /// Reads "type", "hero_id", "item_id" and "num" from a reply table; false when it is not one.
    /// </summary>
    public bool Decode(object orgData)
    {
        Hashtable data = orgData as Hashtable;
        if (data == null)
            return false;
        DB.DatabaseTools.UpdateData(data, "type", ref type);
        DB.DatabaseTools.UpdateData(data, "hero_id", ref hero_id);
        DB.DatabaseTools.UpdateData(data, "item_id", ref item_id);
        DB.DatabaseTools.UpdateData(data, "num", ref num);
        if (string.IsNullOrEmpty(type))
            type = hero_id > 0 ? "hero" : "item";
        return true;
    }
}
