/// <summary>
/// One gift level row: internal id, level number and cumulative point threshold.
/// </summary>
public class Gift_LevelInfo
{
    public long internalId;
    public int Gift_Level;
    public int Total_Gift_Value;
}
