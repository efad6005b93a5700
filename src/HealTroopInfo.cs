/// <summary>
/// Mutable record of one wounded troop type: its ID, how many are wounded and how many are chosen
/// for healing.
/// </summary>
public class HealTroopInfo
{
    public string ID;
    public long total;
    public long healing;

    public HealTroopInfo(string id, long total, long healing)
    {
        ID = id;
        this.total = total;
        this.healing = healing;
    }
}
