/// <summary>
/// Config row for one gem handbook entry, mapped from the id, sort_id, priority and name columns;
/// LocName translates name.
/// </summary>
public class EquipmentGemHandbookInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "sort_id")]
    public string sortId;

    [Config(Name = "priority")]
    public int priority;

    [Config(Name = "name")]
    public string name;

    public string LocName
    {
        get { return Utils.XLAT(name); }
    }
}
