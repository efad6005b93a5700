/*
 * Fills a skill icon from config: the group's icon image always, and for unlocked groups also the
 * skill level and the group's star count. Locked groups are greyed out with the level display
 * hidden.
 */
using Database;
using DB;
using UnityEngine;

public class DragonSkillIcon : MonoBehaviour
{
    [SerializeField] GameObject _rootUnlocked;
    [SerializeField] GameObject _rootStarLevel;
    [SerializeField] UITexture _icon;
    [SerializeField] UILabel _level;
    [SerializeField] UILabel _starLevel;
    
    public void SetSkillId(long skillId)
    {
        ConfigDragonSkillMainInfo skillMainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(skillId);
        if(skillMainInfo == null)
        {
            D.error("can not find skill info for skill id: "+ skillId);
            return;
        }

        ConfigDragonSkillGroupInfo groupInfo = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupInfo(skillMainInfo.group_id);
        if(groupInfo == null)
        {
            D.error("can not find skill group info for skill id: " + skillId);
            return;
        }
        BuilderFactory.Instance.HandyBuild(_icon, groupInfo.IconPath);

        //已经解锁的显示星级和级别，否则置灰
        bool unlocked = ConfigManager.inst.DB_ConfigDragonSkillGroup.CheckDragonSkillGroupIsUnLock(groupInfo.internalId);
        // An unlocked group restores normal colors. A locked group greys the icon and hides the
        // level root.
        if(unlocked)
        {
            _rootUnlocked.SetActive(true);
            _level.text = skillMainInfo.level.ToString();
            var dragonData = PlayerData.inst.dragonData;
            if (dragonData == null)
            {
                D.error("no dragon data");
                return;
            }

            int starLevel = dragonData.GetSkillGroupStarLevel(groupInfo.internalId);
            _starLevel.text = starLevel.ToString();
            // The star badge appears only when the group has at least one star.
            _rootStarLevel.SetActive( starLevel > 0);
            GreyUtility.Normal(_icon.gameObject);
        }
        else
        {
            _rootUnlocked.SetActive(false);
            GreyUtility.Grey(_icon.gameObject);
        }
    }
}
