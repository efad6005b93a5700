/*
 * Shows a dragon icon and its skill icons for a war report. Init hides the object when there is no
 * data or no level. It then builds the dragon icon from the parsed tendency and level, using the
 * phantom variant when the type says so. For each skill ID it reads the star count from the
 * parallel list at the same index and resolves the skill main info and then its group info. It
 * adds an artifact bonus, builds an IconData, and feeds the whole list to skillList.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DragonSkillForWarReportComponent : ComponentRenderBase {

    public Icon dragon;

    public IconListComponent skillList;

    public override void Init()
    {
        base.Init();

        DragonSkillForWarReportComponentData _data = data as DragonSkillForWarReportComponentData;
        // A missing level is treated as having no dragon.
        if (_data == null || _data.level == null)
        {
            this.gameObject.SetActive(false);
            return;
        }
            

        int _tmpTendency = 0;
        DB.DatabaseTools.UpdateData(_data.tendency, ref _tmpTendency);
        long level = 0;
        DB.DatabaseTools.UpdateData(_data.level, ref level);
        string path = DragonUtils.GetDragonIconPath(_tmpTendency, level, DragonPhantomUtils.IsPhantomDragon(_data.type));
        // The single flag is true here because level was checked above, and the level string is
        // the icon's only text.
        dragon.FeedData(new IconData(path, new bool[] { _data.level != null }, new string[] {_data.level}));

        List<IconData> iconDatas = new List<IconData>();
        if(_data.skill != null)
        {
            for (int i = 0; i < _data.skill.Count; i++)
            {
                string skillID = _data.skill[i].ToString();
                int star = 0;
                // skill_star is read by index alongside skill, and a missing or unparsable entry
                // leaves star at 0.
                if (_data.skill_star != null && i < _data.skill_star.Count)
                {
                    int.TryParse(_data.skill_star[i], out star);
                }
                long _tmpSkillID = 0;
                DB.DatabaseTools.UpdateData(skillID, ref _tmpSkillID);

                // Skills whose ID parses to 0, or whose main or group config is missing, are
                // skipped, so there can be fewer icons than skills.
                if (_tmpSkillID == 0)
                    continue;
                ConfigDragonSkillMainInfo configDragonSkillmain = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(_tmpSkillID);
                if (configDragonSkillmain == null)
                    continue;
                ConfigDragonSkillGroupInfo configDragonSkillGroup = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupInfo(configDragonSkillmain.group_id);
                if (configDragonSkillGroup == null)
                    continue;
                ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_data.artifact);
                string bonus = "";
                // Only learn_method 0 skills can get a bonus. "light_wand" adds +1 to LIGHT
                // skills, and any other artifact adds +1 to DARK skills; for example, light_wand
                // with a LIGHT skill gives "+1".
                if (artifactInfo != null && configDragonSkillGroup.learn_method == 0)//普通技能
                {
                    int temp = 0;
                    if (artifactInfo.activeEffect == "light_wand")
                    {
                        temp = (configDragonSkillGroup.type == ConfigDragonSkillGroupInfo.LIGHT) ? 1 : 0;
                    }
                    else
                    {
                        temp = (configDragonSkillGroup.type == ConfigDragonSkillGroupInfo.DARK) ? 1 : 0;
                    }
                    if (temp > 0)
                    {
                        bonus = "+" + temp;
                    }
                }
                bool[] arr = new bool[]{star > 0};
                // Texts are the level (or "0"), the bonus and the star count; the flag is on only
                // when star > 0.
                IconData skillIcon = new IconData(configDragonSkillGroup.IconPath, arr, new string[] {configDragonSkillmain.level > 0 ? configDragonSkillmain.level.ToString() : "0", bonus, star.ToString()});
                iconDatas.Add(skillIcon);
            }
        }


        var skillList_ComponentData = new IconListComponentData(iconDatas);

        skillList.FeedData(skillList_ComponentData);
    }
}
