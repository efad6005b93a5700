/// <summary>
/// Holds one configuration row read from the id, alliance_activity_id and name columns, and exposes
/// the name through Utils.XLAT.
/// </summary>
public class AllianceActivitySubInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "alliance_activity_id")]
    public long ActivityMainID;

    [Config(Name = "name")]
    public string name;

    public string LocName
    {
        get
        {
            return Utils.XLAT(name);
        }
    }
}
