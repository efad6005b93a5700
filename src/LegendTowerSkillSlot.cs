/*
 * Fills a skill slot's name, level, benefit text and icon from the legend-skill config whenever
 * skillId is assigned, and blanks them when the id is not positive. The serialized Panel holds the
 * widgets that the setter writes to, so they must be wired up before any assignment.
 */
using UnityEngine;

public class LegendTowerSkillSlot : MonoBehaviour
{
    private int _skillId;
    [SerializeField] private Panel panel;
    
    public int skillId
    {
        set
        {
            // Any value of zero or below, such as 0 or -1, takes the clearing branch, which hides
            // the info container and drops the texture.
            if (value > 0)
            {
                _skillId = value;
                LegendSkillInfo info = ConfigManager.inst.DB_LegendSkill.GetSkillInfo(_skillId);
                panel.skillName.text = info.Loc_Name;
                // The level text is the localized term followed by the raw number, so level 3 ends
                // in "3".
                panel.skillLevel.text = I2.Loc.ScriptLocalization.Get("id_lv", true) + info.Level.ToString();
                panel.skillBenefit.text = Utils.GetSkillValueDesc(info);
                panel.InfoContainer.gameObject.SetActive(true);
                BuilderFactory.Instance.HandyBuild(panel.skillTexture, info.Image, null, true, false, string.Empty);
            }
            else
            {
                _skillId = value;
                panel.skillName.text = string.Empty;
                panel.skillLevel.text = string.Empty;
                panel.skillBenefit.text = string.Empty;
                panel.InfoContainer.gameObject.SetActive(false);
                panel.skillTexture.mainTexture = null;
            }
        }

        get
        {
            return _skillId;
        }
    }
    
    [System.Serializable]
    protected class Panel
    {
        public Texture TT_empty;
        public Transform InfoContainer;
        public UITexture skillTexture;
        public UILabel skillName;
        public UILabel skillLevel;
        public UILabel skillBenefit;
    }
}
