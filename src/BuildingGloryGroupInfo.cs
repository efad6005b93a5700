/*
 * Describes one building-glory group row from config and works out its building requirement and
 * glory level cap when asked. ReqBuildingId takes the first key of the requirement dictionary as a
 * building internal id. The level and type getters look that id up in the building table.
 * BuildingGloryMaxLevel scans the glory main table for rows whose groupId equals internalId.
 */
using System.Collections.Generic;
using DB;

public class BuildingGloryGroupInfo
{
    [ConfigAttribute(Name = "id")]
    public string id;

    // 建筑条件
    [ConfigAttribute(Name = "Requirements", CustomParse = true, CustomType = typeof(Requirements))]
    public Requirements require;

    public long ReqBuildingId
    {
        get
        {
            // Stays 0 when there are no requirements or the first key does not parse as a long,
            // because TryParse also writes 0 on failure.
            long buildingId = 0;
            if (require != null && require.requires != null)
            {
                // Only the first key in enumeration order is used, since the loop breaks after one
                // pass.
                foreach (string key in require.requires.Keys)
                {
                    long.TryParse(key, out buildingId);
                    break;
                }
            }

            return buildingId;
        }
    }

    public int ReqBuildingMinLevel
    {
        get
        {
            BuildingInfo buildinginfo = ConfigManager.inst.DB_Building.GetData(ReqBuildingId);

            if (buildinginfo != null)
            {
                return buildinginfo.Building_Lvl;
            }

            // Falls back to level 1 when no building row is found for ReqBuildingId.
            return 1;
        }
    }

    public string BuildingType
    {
        get
        {
            BuildingInfo buildinginfo = ConfigManager.inst.DB_Building.GetData(ReqBuildingId);

            if (buildinginfo != null)
            {
                return buildinginfo.Type;
            }

            return string.Empty;
        }
    }

    public int BuildingGloryMaxLevel
    {
        get
        {
            // Stays 0 when no glory main row belongs to this group; rows with levels 1, 3 and 2
            // give 3.
            int max = 0;

            List<BuildingGloryMainInfo> list = ConfigManager.inst.DB_BuildingGloryMain.GetBuildingGloryMainInfoList();

            if (list != null)
            {
                // 筛选当前是建筑组的繁荣度信息
                list = list.FindAll(x => x.groupId == internalId);

                if (list != null)
                {
                    for (int i = 0; i < list.Count; ++i)
                    {
                        if (max < list[i].level)
                        {
                            max = list[i].level;
                        }
                    }
                }
            }

            return max;
        }
    }

    /// <summary>
    /// Not mapped to a config column; BuildingGloryMaxLevel compares it with each row's groupId.
    /// </summary>
    public long internalId;
}
