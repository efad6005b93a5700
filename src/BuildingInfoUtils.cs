using System.Collections.Generic;
using I2.Loc;

/// <summary>
/// Fills the level table of a building's "more info" popup: a header and one row per level. Every
/// building type of the config has an entry; the wish well lists its wishes, the others their
/// power and benefits.
/// </summary>
public static class BuildingInfoUtils
{
    public delegate void PrepareData(ref string[] headerData, ref List<string[]> elementsData, BuildingInfo buildingInfo);

    /// <summary>
    /// The table builder of each building type.
    /// </summary>
    public static readonly PrepareDataTable PrepareDataMap = new PrepareDataTable();

    /// <summary>
    /// Table builders by building type: the wish well's own, and the level table for every other
    /// type.
    /// </summary>
    public class PrepareDataTable
    {
        private readonly Dictionary<string, PrepareData> _special = new Dictionary<string, PrepareData>
        {
            { "wish_well", PrepareWishWell },
        };

        public PrepareData this[string buildingType]
        {
            get
            {
                PrepareData prepare;
                if (buildingType != null && _special.TryGetValue(buildingType, out prepare))
                {
                    return prepare;
                }
                return PrepareLevels;
            }
        }

        public bool ContainsKey(string buildingType)
        {
            return !string.IsNullOrEmpty(buildingType);
        }
    }

    /// <summary>
    /// Level, power and each shown benefit of every level of the building's type.
    /// </summary>
    public static void PrepareLevels(ref string[] headerData, ref List<string[]> elementsData, BuildingInfo buildingInfo)
    {
        elementsData = new List<string[]>();
        List<string> header = new List<string>();
        header.Add(ScriptLocalization.Get("id_level", true));
        header.Add(ScriptLocalization.Get("id_power", true));
        string[] benefitIds = { buildingInfo.Benefit_ID_1, buildingInfo.Benefit_ID_2, buildingInfo.Benefit_ID_3, buildingInfo.Benefit_ID_4 };
        List<int> shown = new List<int>();
        for (int i = 0; i < benefitIds.Length; i++)
        {
            PropertyDefinition def = Property(benefitIds[i]);
            if (def != null)
            {
                header.Add(def.Name);
                shown.Add(i);
            }
        }
        headerData = header.ToArray();

        int maxLevel = ConfigManager.inst.DB_Building.GetMaxLevelByType(buildingInfo.Type);
        for (int level = 1; level <= maxLevel; level++)
        {
            BuildingInfo info = ConfigManager.inst.DB_Building.GetData(buildingInfo.Type, level);
            if (info == null)
            {
                continue;
            }
            double[] values = { info.Benefit_Value_1, info.Benefit_Value_2, info.Benefit_Value_3, info.Benefit_Value_4 };
            string[] ids = { info.Benefit_ID_1, info.Benefit_ID_2, info.Benefit_ID_3, info.Benefit_ID_4 };
            List<string> row = new List<string>();
            row.Add(level.ToString());
            row.Add(Utils.FormatThousands(info.Power.ToString()));
            for (int i = 0; i < shown.Count; i++)
            {
                PropertyDefinition def = Property(ids[shown[i]]);
                row.Add(def != null ? def.ConvertToDisplayStringValue(values[shown[i]]) : values[shown[i]].ToString());
            }
            elementsData.Add(row.ToArray());
        }
    }

    /// <summary>
    /// Level and what one wish gives of each resource, per wish well level.
    /// </summary>
    public static void PrepareWishWell(ref string[] headerData, ref List<string[]> elementsData, BuildingInfo buildingInfo)
    {
        headerData = new string[]
        {
            ScriptLocalization.Get("id_level", true),
            ScriptLocalization.Get("id_food", true),
            ScriptLocalization.Get("id_wood", true),
            ScriptLocalization.Get("id_ore", true),
            ScriptLocalization.Get("id_silver", true),
        };
        elementsData = new List<string[]>();
        int count = ConfigManager.inst.DB_WishWell.GetLevelCount();
        for (int level = 1; level <= count; level++)
        {
            WishWellData data = ConfigManager.inst.DB_WishWell.GetWishWellDataByLevel(level);
            if (data == null)
            {
                continue;
            }
            elementsData.Add(new string[]
            {
                data.Level.ToString(),
                Utils.FormatThousands(data.Food.ToString()),
                Utils.FormatThousands(data.Wood.ToString()),
                Utils.FormatThousands(data.Ore.ToString()),
                Utils.FormatThousands(data.Silver.ToString()),
            });
        }
    }

    private static PropertyDefinition Property(string benefitId)
    {
        if (string.IsNullOrEmpty(benefitId))
        {
            return null;
        }
        long id = 0;
        DB.DatabaseTools.UpdateData(benefitId, ref id);
        return id != 0 ? ConfigManager.inst.DB_Properties[id] : ConfigManager.inst.DB_Properties[benefitId];
    }
}
