/// <summary>
/// Event-centre entry of the server relocation event for players leaving their kingdom.
/// </summary>
public class OutRelocationUIData : InRelocationUIData
{
    protected override bool IsIn
    {
        get { return false; }
    }

    public override ActivityType Type
    {
        get { return ActivityType.OutRelocation; }
    }

    public override string EventKey
    {
        get { return "migrate_out"; }
    }

    public override string ActivityDesc
    {
        get { return Utils.XLAT("event_kingdom_relocation_out_description"); }
    }
}
