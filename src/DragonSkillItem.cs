/*
 * One skill slot view with several states: showing a skill (SetData), empty with a category icon
 * (Empty), locked with the required dragon level (Lock), or dimmed (MarkMask). Each state setter
 * first calls NormalHide to turn off the sub-objects and then enables the ones it needs. The
 * SetChildVisable overloads skip null references, so a prefab may leave parts unassigned. skill_id
 * and GroupId remember which skill is shown, and Reresh uses them to update only the level and
 * bonus text when a new skill id from the same group arrives. Clicking a shown skill opens the
 * upgrade popup for its group.
 */
using UnityEngine;
using DB;
using System.Collections.Generic;
using UI;

public class DragonSkillItem : MonoBehaviour
{
    private const string IMAGE_PATH = "Texture/Dragon/";

    public UISprite bg;
    public GameObject lockContent;
    public GameObject newskillLockGo;
    public GameObject skillContent;
    public GameObject levContent;
    public GameObject stateContent;
    public GameObject maskContent;
    public UILabel requireLabel;
    public UISprite upgradeArrow;
    public UITexture emptyIcon;
    public UITexture dragonKillIcon;
    public UILabel skillLev;
    public UILabel skillLevState;

    public GameObject rootStarLevel;

    public UILabel labelStarLevel;

    /// <summary>
    /// 0 means no skill is shown; SetData stores only positive ids.
    /// </summary>
    private long skill_id = 0;
    public long GroupId { get; set; }

    public bool showState = false;

    public UILabel extraLevel;

    public void Reresh(long skill_id)
    {
        ConfigDragonSkillMainInfo info = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(skill_id);
        ConfigDragonSkillGroupInfo dragonSkillGroupInfo = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupInfo(info.group_id);

        // Once a skill is shown, ids from other groups are ignored completely, before even the
        // bonus label is touched.
        if (this.skill_id != 0 && GroupId != dragonSkillGroupInfo.internalId)
            return;
        int extraLev = DBManager.inst.DB_Artifact.GetExtarLevel(PlayerData.inst.uid, dragonSkillGroupInfo.internalId);
        if (extraLev > 0)
        {
            extraLevel.text = "+" + extraLev;
        }
        else
        {
            extraLevel.text = string.Empty;
        }

        // The first skill shown goes through the full SetData path.
        if (this.skill_id == 0)
        {
            SetData(skill_id);
            return;
        }
        // For the same id, only the bonus label is refreshed.
        if (skill_id == this.skill_id)
            return;
        if (GroupId != dragonSkillGroupInfo.internalId)
            return;
        this.skill_id = skill_id;
        // Only the level label changes; the icon and star level are kept because the group is the
        // same.
        skillLev.text = info.level.ToString();
    }

    public void SetData (long skill_id)
    {
        // Clear releases the icons and restores an alpha of 1 after MarkMask, and NormalHide
        // resets visibility; an id of zero or less then leaves the slot blank.
        Clear();
        NormalHide();
        if (skill_id <= 0)
            return;
        this.skill_id = skill_id;
        ConfigDragonSkillMainInfo info = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(skill_id);
        ConfigDragonSkillGroupInfo dragonSkillGroupInfo = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupInfo(info.group_id);
        skillLev.text = info.level.ToString();

        GroupId = info.group_id;

        // With showState on, a set-up skill at level 0 shows "Forgoten" and a set-up skill at any
        // other level shows an empty label; otherwise the label keeps its earlier text.
        if (showState && IsForgoten())
        {
            if (info.level == 0)
            {
                skillLevState.text = "Forgoten";
            }
            else
            {
                skillLevState.text = string.Empty;
            }
        }

        SetChildVisable(skillContent, true);
        SetChildVisable(levContent, true);
        BuilderFactory.Instance.HandyBuild(dragonKillIcon, dragonSkillGroupInfo.IconPath, null);

        int extraLev = DBManager.inst.DB_Artifact.GetExtarLevel(PlayerData.inst.uid, dragonSkillGroupInfo.internalId);
        if (extraLev > 0)
        {
            extraLevel.text = "+" + extraLev;
        }
        else
        {
            extraLevel.text = string.Empty;
        }

        if (PlayerData.inst.dragonData != null)
        {
            int starLevel = PlayerData.inst.dragonData.GetSkillGroupStarLevelBySkillId(skill_id);
            // The bool cast is Unity's existence check, so a missing or destroyed star root is
            // skipped.
            if (starLevel > 0 && (bool)rootStarLevel)
            {
                SetChildVisable(rootStarLevel, true);
                labelStarLevel.text = starLevel.ToString();
            }
        }
    }

    bool IsForgoten ()
    {
        return PlayerData.inst.dragonData.Skills.IsSetupSkill(skill_id);
    }

    public void Clear()
    {
        BuilderFactory.Instance.Release(dragonKillIcon);
        BuilderFactory.Instance.Release(emptyIcon);
        UIWidget bg = this.gameObject.GetComponent<UIWidget>();
        if (bg != null)
        {
            bg.alpha = 1.0f;
        }
    }

    public void DisplayUpgrade()
    {
        // The upgrade arrow only appears on a slot that shows a skill.
        if (skill_id > 0)
        {
            SetChildVisable(upgradeArrow, true);
        }
    }

    public void ShowLock (bool show)
    {
        NGUITools.SetActive(newskillLockGo, show);
        NGUITools.SetActive(levContent, !show);
    }

    public void Empty (string type)
    {
        NormalHide();
        string path = IMAGE_PATH;
        // The keys match the category names used by DragonSkillContainer; an unknown key leaves
        // the path as just the folder.
        switch (type)
        {
            case "attack":
                path += "icon_dragon_skill_attack";
                break;
            case "defend":
                path += "icon_dragon_skill_defense";
                break;
            case "gather":
                path += "icon_dragon_skill_gather";
                break;
            case "attack_monster":
                path += "icon_dragon_skill_monster";
                break;
        }
        SetChildVisable(emptyIcon, true);
        BuilderFactory.Instance.HandyBuild(emptyIcon, path, null);
    }

    public void MarkMask ()
    {
        UIWidget bg = this.gameObject.GetComponent<UIWidget>();
        if (bg != null)
        {
            // 0.3 dims the slot; Clear sets it back to 1.
            bg.alpha = 0.3f;
        }
        SetChildVisable(levContent, false);   
    }

    public void Lock (int reqLev = 0)
    {
        NormalHide();
        // The requirement label is shown only for a positive level, so 0 means locked with no
        // requirement text.
        SetChildVisable(requireLabel, reqLev > 0);
        if (requireLabel != null)
        {
            if (reqLev > 0)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("num", reqLev.ToString());
                requireLabel.text = I2.Loc.ScriptLocalization.GetWithPara("dragon_skill_require", param);
            }
            else
            {
                requireLabel.text = string.Empty;
            }
        }
        SetChildVisable(lockContent, true);
    }

    void NormalHide ()
    {
        SetChildVisable(emptyIcon, false);
        SetChildVisable(upgradeArrow, false);
        SetChildVisable(levContent, false);
        SetChildVisable(skillContent, false);
        SetChildVisable(levContent, false);
        // stateContent follows showState instead of always being hidden.
        SetChildVisable(stateContent, showState);
        SetChildVisable(maskContent, false);
        SetChildVisable(requireLabel, false);
        SetChildVisable(lockContent, false);
        SetChildVisable(newskillLockGo, false);

        if ((bool)rootStarLevel)
        {
            SetChildVisable(rootStarLevel, false);
        }
    }

    /// <summary>
    /// Unwraps the widget to its GameObject so both overloads share the same null-safe toggle.
    /// </summary>
    void SetChildVisable(UIWidget widget, bool visiable = false)
    {
        if (widget != null)
        {
            SetChildVisable(widget.gameObject, visiable);
        }
    }

    void SetChildVisable(GameObject widget, bool visiable = false)
    {
        if (widget != null)
        {
            NGUITools.SetActive(widget, visiable);
        }
    }

    public void OnDragonSkillClick()
    {
        if (skill_id > 0)
        {
            ConfigDragonSkillMainInfo info = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(skill_id);
            DragonSkillUpgradePopup.Parameter param = new DragonSkillUpgradePopup.Parameter();
            param.dragonSkillGroupID = info.group_id;
            UIManager.inst.OpenPopup("Dragon/DragonSkillUpgradePopup", param);
        }
    }
}
