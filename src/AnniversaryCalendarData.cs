/// <summary>
/// Anniversary calendar activity data with no members beyond its base.
/// </summary>
public class AnniversaryCalendarData : ActivityBaseData
{
    
}
