/// <summary>
/// A tech counts as unlimited when any experience step below maxExpIndex equals -1; null info gives
/// false.
/// </summary>
public class AllianceTechUtils
{
    public static bool IsUnlimitedTech(AllianceTechInfo techInfo)
    {
        if (techInfo != null)
        {
            for (int i=0;i<techInfo.maxExpIndex;i++)
            {
                if (techInfo.GetExp(i) == -1)
                    return true;
            }
        }
        return false;
    }
}
