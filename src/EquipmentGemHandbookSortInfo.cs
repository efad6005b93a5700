/// <summary>
/// Config row for a gem handbook sort category: id, slot_type text, priority used for ordering, and
/// name; LocName translates name.
/// </summary>
public class EquipmentGemHandbookSortInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "slot_type")]
    public string slotType;

    [Config(Name = "priority")]
    public int priority;

    [Config(Name = "name")]
    public string name;

    public string LocName
    {
        get { return Utils.XLAT(name); }
    }
}
