/*
 * Read-only skill row. SetData stores a skill and fills its name, level, value and icon, and the
 * icon path is prefixed with the UI texture path. Pressing the icon opens a popup with the skill
 * description.
 */
using UnityEngine;
using I2.Loc;
using UI;

public class LegendSkillNormalItem : MonoBehaviour {

    public UITexture skillIcon;
    public UILabel skillName;
    public UILabel skillValue;
    public UILabel skillLevel;
    LegendSkillInfo _skill;

    public void SetData(LegendSkillInfo skill)
    {
        _skill = skill;
        UpdateUI();
    }

    /// <summary>
    /// The skill reference is kept, so an icon press after Clear still opens the description.
    /// </summary>
    public void Clear()
    {
        if (skillIcon != null)
        {
            BuilderFactory.Instance.Release(skillIcon);
        }
    }

    public void OnSkillIconPress()
    {
        CommonDetailDlg.Parameter param = new CommonDetailDlg.Parameter();
        param.title = ScriptLocalization.Get("hero_altar_uppercase_skill_info", true);
        param.detail = _skill.Loc_Desc;
        UIManager.inst.OpenPopup("CommonDescPopup", param);
    }

    private void UpdateUI()
    {
        skillValue.text = Utils.GetSkillValueDesc(_skill);

        string path = Utils.GetUITextPath() + _skill.Image;
        BuilderFactory.Instance.HandyBuild(skillIcon, path, null);
        skillName.text = _skill.Loc_Name;
        
        skillLevel.text = ScriptLocalization.Get("id_lv", true) + _skill.Level.ToString();
    }
}
