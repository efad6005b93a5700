/// <summary>
/// One slot of the tavern wheel: the reward it gives and its grade (a row of the grade table).
/// </summary>
public class TavernWheelMainInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "group_id")]
    public long groupId;

    [Config(Name = "grade_id")]
    public long gradeId;

    [Config(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward rewards;
}
