/*
 * Displays one legend skill with upgrade controls. SetData stores the skill, its next level and
 * the owning legend record, then fills the row; without a next level the upgrade area is hidden.
 * While a next level exists, Update calls Refresh every frame, so label colours and the button
 * follow the player's resources and legend level. Pressing upgrade passes the next level's id to
 * UpdagteSkillHandler, which Clear drops.
 */
using UnityEngine;
using System;
using I2.Loc;
using UI;

public class LegendSkillItem : MonoBehaviour
{

    public UITexture skillIcon;
    public UILabel skillName;
    public UILabel skillValue;
    public UILabel skillLevel;
    LegendSkillInfo _skill;
    public UILabel sliver;
    public UILabel skillPoint;
    public GameObject upgradeContent;
    LegendSkillInfo nextLevel;
    public UIButton upgradeButton;
    public GameObject sliverRequire;
    public Action<long> UpdagteSkillHandler;
    private DB.LegendData _legendData;

    private Color normalColor = new Color(0.9411765f, 0.87058824f, 0.7411765f, 1);
    private Color noEnoughColor = Color.red;

    public void SetData(LegendSkillInfo skill, DB.LegendData legendData)
    {
        _skill = skill;
        // A null result hides the upgrade controls and stops the per-frame refresh.
        nextLevel = ConfigManager.inst.DB_LegendSkill.GetNextLevel(_skill.ID, _skill.type);
        _legendData = legendData;

        UpdateUI();
        
    }

    void Start()
    {

    }

    public void Clear()
    {
        if (skillIcon != null)
        {
            BuilderFactory.Instance.Release(skillIcon);
        }
        UpdagteSkillHandler = null;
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
        if (nextLevel == null)
        {
            upgradeContent.gameObject.SetActive(false);
            skillValue.text = Utils.GetSkillValueDesc(_skill);
        }
        else
        {
            Refresh();
        }
        skillLevel.text = ScriptLocalization.Get("id_lv", true) + _skill.Level.ToString();
        string path = _skill.Image;
        BuilderFactory.Instance.HandyBuild(skillIcon, path, null);
        skillName.text = _skill.Loc_Name;
        // The silver requirement row is hidden when there is no next level or its silver cost is 0
        // or less.
        if (nextLevel == null || nextLevel.cost.silver <= 0)
        {
            NGUITools.SetActive(sliverRequire, false);
        }
        else
        {
            NGUITools.SetActive(sliverRequire, true);
        }

    }

    private void Refresh()
    {
        upgradeContent.gameObject.SetActive(true);

        sliver.text = nextLevel.cost.silver.ToString();
        skillValue.text = Utils.GetSkillValueDesc(_skill);

        sliver.color = nextLevel.cost.IsSilverEnough() ? normalColor : noEnoughColor;

        skillPoint.text = nextLevel.skillPoints.ToString();
        // Skill points turn red when the next level needs more than the player has, e.g. 3 needed
        // with 2 available.
        skillPoint.color = nextLevel.skillPoints <= PlayerData.inst.userData.skillPoint ? normalColor : noEnoughColor;

        bool allSatified = false;
        allSatified = nextLevel.cost.IsSilverEnough() && !(nextLevel.skillPoints > PlayerData.inst.userData.skillPoint);
        // The button depends only on the legend's level reaching the next level's generalLevel;
        // silver and skill points only change label colours. _legendData must be set by this
        // point.
        upgradeButton.isEnabled = nextLevel.generalLevel <= _legendData.Level;
    }

    void Update()
    {
        if (nextLevel == null)
        {
            return;
        }
        Refresh();
    }

    public void OnUpdateSkillBtPress()
    {
        if (UpdagteSkillHandler != null && nextLevel != null)
        {
            UpdagteSkillHandler(nextLevel.internalId);
        }
    }
}
