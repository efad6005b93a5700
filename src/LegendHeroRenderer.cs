/*
 * Fills one list cell with a legend's portrait, power and level, and keeps the data so the menu
 * dialog's sort can read it back through GetLegendData. The level shown comes from the legend's
 * Xp, not from its Level field.
 */
using DB;
using UnityEngine;
using UI;
using I2.Loc;

public class LegendHeroRenderer : MonoBehaviour
{
    public UITexture m_Portrait;
    public UILabel m_Level;
    public UILabel m_Power;
    private LegendData m_LegendData;
    public void SetData(LegendData legendData)
    {
        m_LegendData = legendData;
        var info = ConfigManager.inst.DB_Legend.GetLegendInfo(legendData.LegendID);
        // When the config entry is missing, an error is logged and the portrait is left as it was,
        // but the labels are still filled.
        if (info != null)
        {
            BuilderFactory.Instance.HandyBuild(m_Portrait, info.Icon, null, true, false, string.Empty);
        }
        else
        {
            D.error("Bad Legend Data.");
        }

        m_Power.text = Utils.FormatThousands(legendData.Power.ToString());
        long nextLevelXp;
        int level = ConfigManager.inst.DB_LegendPoint.GetLegendLevelByXP(legendData.Xp, out nextLevelXp);
        m_Level.text = "Lv. " + Utils.FormatThousands(level.ToString());
    }

    public LegendData GetLegendData()
    {
        return m_LegendData;
    }

    public void OnInfoPressed()
    {

    }
}
