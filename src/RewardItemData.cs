/// <summary>
/// Plain field holders for a reward item, a booth item and an id/value pair.
/// </summary>
public class RewardItemData
{
    public long itemId;
    public int count;
    public long mainId;
}

public class BoothItemData
{
    public long itemId;
    public int itemCount;
}

public class RewardPair
{
    public long internalId;
    public int value;
}
