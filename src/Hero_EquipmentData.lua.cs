/*
 * An equipment record filled by ConfigHero_Equipment.BuildDB. It holds its internal and text ids,
 * asset names, localization keys and a list of benefit ranges. Benefit also holds the column-name
 * prefixes that BuildDB joins with slot numbers 1 to MAX_BENEFIT_COUNT.
 */
using System.Collections.Generic;
using I2.Loc;

public class Hero_EquipmentData : IGameData
{
    public int Essence;
    public static readonly int MAX_MATERIAL_REQUIREMENT = 3;

    public int SetInternalID;
    public string LOC_Name_ID;
    public string LOC_Description_ID;
    public string Asset_Filename;
    public string Asset_AlterName;
    public string Prefab1;
    public string Prefab2;

    /// <summary>
    /// Holds only the benefit slots whose id cell was non-empty, in slot order, so a list position
    /// is not a slot number.
    /// </summary>
    public List<Benefit> benefits = new List<Benefit>();

    public class Benefit
    {
        public const int MAX_BENEFIT_COUNT = 4;

        public const string BENEFIT_ID_NAME_PRE = "benefit_id_";
        public const string BENEFIT_MIN_NAME_PRE = "benefit_min_";
        public const string BENEFIT_MAX_NAME_PRE = "benefit_max_";

        public int benefitId;
        /// <summary>
        /// maxValue and minValue come from the "benefit_max_N" and "benefit_min_N" columns, read as
        /// floats.
        /// </summary>
        public float maxValue;

        public float minValue;
    }

    public static readonly int InvalidID = 0;
    private long _internalID;
    private string _id;

    public long InternalID
    {
        get { return _internalID; }
        set { _internalID = value; }
    }

    public string ID
    {
        get { return _id; }
        set { _id = value; }
    }

    /// <summary>
    /// Another name for ID; both read and write the same _id field.
    /// </summary>
    public string uniqueId
    {
        get { return ID; }
        set { ID = value; }
    }

    /// <summary>
    /// Looks up LOC_Name_ID through ScriptLocalization.Get on every access, so the result follows
    /// the current language.
    /// </summary>
    public string Name
    {
        get { return ScriptLocalization.Get(LOC_Name_ID, true); }
    }

    public float GetBenefitValueByLevel(int benefitIndex, int level)
    {
        return 0;
    }
}
