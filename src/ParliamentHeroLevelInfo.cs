/// <summary>
/// Holds one level row keyed by its level text; Level converts that text to int through
/// DatabaseTools.UpdateData, starting from 0.
/// </summary>
public class ParliamentHeroLevelInfo
{
    public long internalId;

    [ConfigAttribute(Name = "level")]
    public string level;

    [ConfigAttribute(Name = "exp_req")]
    public long requireExp;

    public int Level
    {
        get
        {
            int value = 0;
            DB.DatabaseTools.UpdateData(level, ref value);
            return value;
        }
    }

}
