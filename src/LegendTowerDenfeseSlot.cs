/*
 * Shows the legend assigned to the tower defense slot. Assigning legendId drives the whole
 * display. A nonzero id with a stored legend shows portrait, level, power, skills and the cancel
 * button. A zero id shows the empty portrait and hides level and power. The cancel button forwards
 * to onCancelButtonClick, which the owning dialog sets.
 */
using System;
using UnityEngine;
using DB;

public class LegendTowerDenfeseSlot : MonoBehaviour
{
    public Action onCancelButtonClick;

    private long _legendId;

    [SerializeField]
    private Panel panel;


    [Serializable]
    protected class Panel
    {
        public UITexture portrait;
        public Texture TT_emptyPortrait;
        public UILabel level;
        public UILabel power;
        public UIButton BT_Cancel;
        /// <summary>
        /// Three skill slots; slots beyond a legend's skills get skill id 0.
        /// </summary>
        public LegendTowerSkillSlot[] skillSlots = new LegendTowerSkillSlot[3];
    }

    #region Properties
    public long legendId
    {
        get
        {
            return _legendId;
        }
        set
        {
            _legendId = value;
            // When a nonzero id has no stored legend, execution falls through to the shared tail
            // below: skills are zeroed and cancel is hidden, while level and power stay active.
            if (value != 0L)
            {
                panel.level.gameObject.SetActive(true);
                panel.power.gameObject.SetActive(true);
                DB.LegendData data = DBManager.inst.DB_Legend.GetLegend(value);
                if (data != null)
                {
                    DB.LegendData currentLegend = DBManager.inst.DB_Legend.GetLegend(legendId);
                    LegendInfo legendInfo = ConfigManager.inst.DB_Legend.GetLegendInfo(currentLegend.LegendID);
                    // Returning here skips the tail, so skill slots and the cancel button keep
                    // their previous state.
                    if (legendInfo == null)
                        return;

                    BuilderFactory.Instance.HandyBuild(panel.portrait, legendInfo.Icon, null);

                    long xpRequirement;
                    // Only the level is used here; the XP requirement output is not read.
                    int levelData = ConfigManager.inst.DB_LegendPoint.GetLegendLevelByXP(currentLegend.Xp, out xpRequirement);

                    panel.power.text = Utils.FormatThousands(currentLegend.Power.ToString());
                    // Example: level 12 shows "Lv. 12".
                    panel.level.text = "Lv. " + Utils.FormatThousands(levelData.ToString());

                    if (data.Skills == null)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            panel.skillSlots[i].skillId = 0;
                        }
                    }
                    else
                    {
                        int i = 0;
                        for (; i < data.Skills.Length; i++)
                        {
                            panel.skillSlots[i].skillId = data.Skills[i];
                        }

                        for (; i < 3; i++)
                        {
                            panel.skillSlots[i].skillId = 0;
                        }
                    }

                    panel.BT_Cancel.gameObject.SetActive(true);

                    // Returning here skips the tail that zeroes skills and hides cancel.
                    return;
                }
            }
            else
            {
                panel.portrait.mainTexture = panel.TT_emptyPortrait;
                panel.level.gameObject.SetActive(false);
                panel.power.gameObject.SetActive(false);
            }
            // Shared tail for a zero id and for a legend that is not found.
            for (int i = 0; i < 3; i++)
            {
                panel.skillSlots[i].skillId = 0;
            }
            panel.BT_Cancel.gameObject.SetActive(false);
        }
    }
    #endregion

    #region Event handlers
    public void OnCancelLegend()
    {
        if (onCancelButtonClick != null)
        {
            onCancelButtonClick();
        }
    }
    #endregion
}
