using DB;
using UnityEngine;

/// <summary>
/// One learned active talent skill in the dragon knight's skill list; its icon child carries the
/// DragonKnightDragDropItem that drags the skill (TalentInfo) into an assigned slot.
/// </summary>
public class DragonKnightSkillSettingItemRenderer : MonoBehaviour
{
    public UITexture icon;
    public UILabel nameLabel;
    public UILabel manaLabel;
    public GameObject assignedMark;

    private DragonKnightTalentInfo _talentInfo;

    public DragonKnightTalentInfo TalentInfo
    {
        get { return _talentInfo; }
    }

    public void SetData(DragonKnightTalentInfo info)
    {
        _talentInfo = info;
        if (info == null)
        {
            return;
        }
        if (icon != null)
        {
            BuilderFactory.Instance.HandyBuild(icon, info.imagePath, null, true, false, string.Empty);
        }
        if (nameLabel != null)
        {
            nameLabel.text = info.LocName;
        }
        if (manaLabel != null)
        {
            manaLabel.text = info.manaCost.ToString();
        }
        if (assignedMark != null)
        {
            assignedMark.SetActive(IsAssigned(info.internalId));
        }
    }

    static bool IsAssigned(long talentId)
    {
        DragonKnightDungeonData dungeonData = DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0L);
        return dungeonData != null && dungeonData.AssignedSkill != null && dungeonData.AssignedSkill.talentSkills.ContainsValue(talentId);
    }

}
