/// <summary>
/// City constants.
/// </summary>
public class CityDetails
{
    /// <summary>
    /// Zone of the city a building stands in; the same numbers as CityPlotController.PLOT_TYPE.
    /// </summary>
    public enum CITY_ZONE_TYPE
    {
        URBAN = 0,
        RURAL = 1,
        FIXED = 2,
    }
}
