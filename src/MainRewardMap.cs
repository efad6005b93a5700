/// <summary>
/// A tavern wheel reward row offered for selection: its main table id and its rewards.
/// </summary>
public class MainRewardMap
{
    public long mainId;
    public Reward rewards;
}
