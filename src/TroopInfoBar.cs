using I2.Loc;
using UnityEngine;

/// <summary>
/// One troop of a war report row: its portrait, name and tier, how many went in and how many were
/// lost.
/// </summary>
public class TroopInfoBar : MonoBehaviour
{
    public UITexture m_Icon;
    public UILabel m_Name;
    public UILabel m_Tier;
    public UILabel m_Total;
    public UILabel m_Lost;

    public void SetData(TroopInfo info, long total, long lost)
    {
        if (info == null)
        {
            return;
        }
        if (m_Name != null)
        {
            m_Name.text = ScriptLocalization.Get(info.m_UnitName, true);
        }
        if (m_Tier != null)
        {
            m_Tier.text = info.m_Tier > 0 ? Utils.GetRomaNumeralsBelowTen(info.m_Tier) : string.Empty;
        }
        if (m_Total != null)
        {
            m_Total.text = Utils.FormatThousands(total.ToString());
        }
        if (m_Lost != null)
        {
            m_Lost.text = "-" + Utils.FormatThousands(lost.ToString());
        }
        if (m_Icon != null && !string.IsNullOrEmpty(info.m_Icon))
        {
            BuilderFactory.Instance.HandyBuild(m_Icon, info.m_Icon, null, true, false, string.Empty);
        }
    }
}
