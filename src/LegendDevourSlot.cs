/*
 * One portrait cell used both as a candidate and as a devour slot. SetData stores the legend and
 * click callback and redraws, with null clearing the cell. OnClicked passes the stored legend,
 * possibly null, to the callback.
 */
using DB;
using System;
using UnityEngine;

public class LegendDevourSlot : MonoBehaviour
{
    public UITexture m_Portrait;
    public UILabel m_Level;
    public UILabel m_Exp;
    private LegendData m_LegendData;
    private Action<LegendData> m_Callback;

    public void SetData(LegendData legendData, Action<LegendData> callback)
    {
        m_LegendData = legendData;
        m_Callback = callback;
        UpdateUI();
    }

    private void UpdateUI()
    {
        if (m_LegendData == null)
        {
            m_Portrait.mainTexture = null;
            m_Exp.text = string.Empty;
            m_Level.text = string.Empty;
        }
        else
        {
            LegendInfo info = ConfigManager.inst.DB_Legend.GetLegendInfo(m_LegendData.LegendID);
            // The portrait is rebuilt only when config exists; otherwise it keeps whatever texture
            // it had.
            if (info != null)
            {
                BuilderFactory.Instance.HandyBuild(m_Portrait, info.Icon, null, true, false, string.Empty);
            }

            // Shows the legend's whole XP total as the amount it would give.
            m_Exp.text = string.Format("+ {0} EXP", Utils.FormatThousands(m_LegendData.Xp.ToString()));

            long nextLevelXp;
            // Level is derived from total XP; the next-level output is not used.
            int levle = ConfigManager.inst.DB_LegendPoint.GetLegendLevelByXP(
                m_LegendData.Xp, out nextLevelXp);
            m_Level.text = "Lv. " + Utils.FormatThousands(levle.ToString());
        }
    }

    public LegendData GetLegendData()
    {
        return m_LegendData;
    }

    public void OnClicked()
    {
        if (m_Callback != null)
        {
            m_Callback(m_LegendData);
        }
    }
}
