/*
 * Shows a legend's portrait, its level derived from its Xp, a progress bar toward the next level,
 * and the text current xp plus gain over next-level xp. LegendExpDialog calls SetExpText again
 * whenever the staged gain changes.
 */
using DB;
using UnityEngine;

public class LegendExpWindow : MonoBehaviour
{
    public UITexture m_Portrait;
    public UILabel m_Level;
    public UISlider m_ExpSlider;
    public UILabel m_ExpValue;

    public void SetData(LegendData legendData)
    {
        LegendInfo info = ConfigManager.inst.DB_Legend.GetLegendInfo(legendData.LegendID);
        BuilderFactory.Instance.HandyBuild(m_Portrait, info.Icon, null, true, false, string.Empty);
        long nextLevelXp;
        m_Level.text = Utils.FormatThousands(ConfigManager.inst.DB_LegendPoint.GetLegendLevelByXP(legendData.Xp, out nextLevelXp).ToString());
        // The float cast stops integer division, e.g. 750 / 1000 gives 0.75 rather than 0.
        m_ExpSlider.value = legendData.Xp / (float)nextLevelXp;
        SetExpText(legendData.Xp, nextLevelXp, 0);
    }

    public void SetExpText(long xp, long nextXp, long gain)
    {
        // The NGUI color tag draws "+gain" in green, and the text returns to the normal color at
        // [-].
        m_ExpValue.text = string.Format("{0}[00FF00]+{1}[-]/{2}", Utils.FormatThousands(xp.ToString()), Utils.FormatThousands(gain.ToString()), Utils.FormatThousands(nextXp.ToString()));
    }
}
