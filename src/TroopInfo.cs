/// <summary>
/// A troop as war reports show it: the unit id, the name of its troop class (reports group their
/// rows by it), its own name, tier and portrait. TroopInfoManager keeps one per unit id.
/// </summary>
public class TroopInfo
{
    public string m_ID = string.Empty;

    /// <summary>
    /// Localization id of the troop class's name.
    /// </summary>
    public string m_Name = string.Empty;

    /// <summary>
    /// Localization id of the unit's own name.
    /// </summary>
    public string m_UnitName = string.Empty;

    public int m_Tier;

    public string m_Icon = string.Empty;

    public TroopInfo(string id)
    {
        m_ID = id ?? string.Empty;
        Unit_StatisticsInfo unit = ConfigManager.inst != null && ConfigManager.inst.DB_Unit_Statistics != null
            ? ConfigManager.inst.DB_Unit_Statistics.GetData(m_ID)
            : null;
        if (unit != null)
        {
            m_Name = unit.Troop_Class_NAME_LOC;
            m_UnitName = unit.Troop_Name_LOC_ID;
            m_Tier = unit.Troop_Tier;
            m_Icon = unit.Troop_ICON;
        }
        else
        {
            m_Name = m_ID + "_name";
            m_UnitName = m_ID + "_name";
        }
    }
}
