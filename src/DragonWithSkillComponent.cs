/*
 * Shows a scout report's dragon and skills. A no_dragon value that parses to 1 shows the notice
 * label instead of the dragon icon; otherwise the icon comes from the parsed tendency and level.
 * The skill dictionary maps group IDs to level strings, and star counts are looked up under the
 * same keys. Each skill icon gets the same artifact bonus rule as the war report view, and the
 * icons are fed to skillList.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;
public class DragonWithSkillComponent : ComponentRenderBase
{
    public Icon dragon;

    public IconListComponent skillList;

    public UILabel noDragonLabel;

    public override void Init()
    {
        base.Init();

        DragonWithSkillComponentData _data = data as DragonWithSkillComponentData;
        if (_data == null)
        {
            this.gameObject.SetActive(false);
            return;
        }

        // Only the parsed value 1 counts as no dragon; any other value shows the dragon.
        int noDragon = 0;
        DatabaseTools.UpdateData(_data.no_dragon, ref noDragon);
        if (noDragon == 1)
        {
            this.noDragonLabel.gameObject.SetActive(true);
            this.noDragonLabel.text = Utils.XLAT("mail_scout_report_no_dragon_notice");
            this.dragon.gameObject.SetActive(false);
        }
        else
        {
            this.noDragonLabel.gameObject.SetActive(false);
            this.dragon.gameObject.SetActive(true);
            int iColor = 0;
            DB.DatabaseTools.UpdateData(_data.tendency, ref iColor);
            long level = 0;
            DB.DatabaseTools.UpdateData(_data.level, ref level);
            dragon.FeedData(new IconData(DragonUtils.GetDragonIconPath(iColor, level), new string[] { _data.level }));
        }



        // Skill icons are built whether or not a dragon is shown.
        List<IconData> iconDatas = new List<IconData>();
        if (_data.skill != null)
        {
            foreach (KeyValuePair<string, string> value in _data.skill)
            {
                long _tmpValue = 0;
                DatabaseTools.UpdateData(value.Key, ref _tmpValue);
                // Every key is expected to resolve to a group info, because configGroup is used
                // below without a check.
                ConfigDragonSkillGroupInfo configGroup = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupInfo(_tmpValue);

                ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_data.artifact);
                string bonus = "";
                if (artifactInfo != null && configGroup.learn_method == 0)//普通技能
                {
                    int temp = 0;
                    if (artifactInfo.activeEffect == "light_wand")
                    {
                        temp = (configGroup.type == ConfigDragonSkillGroupInfo.LIGHT) ? 1 : 0;
                    }
                    else
                    {
                        temp = (configGroup.type == ConfigDragonSkillGroupInfo.DARK) ? 1 : 0;
                    }
                    if (temp > 0)
                    {
                        bonus = "+" + temp;
                    }
                }
                int star = 0;
                // Stars share the skill's key, and a missing or unparsable entry leaves star at 0.
                if (_data.skill_star != null && _data.skill_star.ContainsKey(value.Key)) 
                {
                    int.TryParse(_data.skill_star[value.Key], out star);
                }
                bool[] arr = new bool[] { star > 0 };
                int level = 0;
                DB.DatabaseTools.UpdateData(value.Value, ref level);
                // The level text shows only when it parses above 0. For example, "3" shows "3",
                // while "0" shows an empty string.
                IconData skillIcon = new IconData(configGroup.IconPath, arr, new string[] {level > 0? value.Value.ToString():string.Empty,bonus, star.ToString()});
                iconDatas.Add(skillIcon);
            }
        }


        var skillList_ComponentData = new IconListComponentData(iconDatas);

        skillList.FeedData(skillList_ComponentData);
    }
}
