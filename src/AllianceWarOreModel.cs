/*
 * Collects one alliance's fortress and temple records into a single list and answers ore and state
 * questions about them. Init reads the score from a server hashtable, then pulls the alliance's
 * fortress rows and its temple row from the local database. GetDataByConfigID and GetCurrentOre
 * only see buildings once Init has run. The static helpers take an untyped building object and
 * branch on its runtime type. For null or any other object they return a neutral value (zero, a
 * default coordinate or NotConstruct), so the result of GetDataByConfigID can be passed straight
 * in even when it is null.
 */
using System.Collections.Generic;

public class AllianceWarOreModel
{
    /// <summary>
    /// Display state of a building. GetBuildingState picks Fight and SelfFight from the ore loss
    /// speed before it looks at the construction string.
    /// </summary>
    public enum State
    {
        Fight,
        SelfFight,
        Uncompleted,
        NotConstruct,
        Constructing,
        Constructed
    }

    /// <summary>
    /// Set from the "score" entry of the hashtable given to Init.
    /// </summary>
    public long Score;
    public static readonly long AC_ROB_FREQUENCY;
    /// <summary>
    /// Chooses one of two config keys by whether the PeakednessBattle activity is open, and reads
    /// it on every access. 0 is passed as the fallback value.
    /// </summary>
    public static double AC_ROB_RATE
    {
        get
        {
            string key = "alliance_warfare_ore_robbing_rate";
            if (ActivityManager.Intance.PeakednessBattle.IsOpend)
            {
                key = "anniversary_2_alliance_warfare_ore_robbing_rate";
            }
            return ConfigManager.inst.DB_GameConfig.GetDoubleValue(key, 0);
        }
    }

    /// <summary>
    /// Holds AllianceFortressData and AllianceTempleData objects side by side. It is typed as
    /// object, so every reader must test the runtime type before using an entry.
    /// </summary>
    private List<object> buildingDataList = new List<object>();

    /// <summary>
    /// The rob frequency is read once, when the type is first touched; the rob rate is read on
    /// each access, so it follows the anniversary activity as it opens or closes.
    /// </summary>
    static AllianceWarOreModel()
    {
        AC_ROB_FREQUENCY = ConfigManager.inst.DB_GameConfig.GetLongValue("alliance_warfare_ore_robbing_frequency", 0);
    }

    public AllianceWarOreModel()
    {

    }

    /// <summary>
    /// Appends to the list without clearing it. Calling Init twice on one instance lists each
    /// building twice and doubles GetCurrentOre. A null orgData returns before any building is
    /// loaded.
    /// </summary>
    public void Init(long allianceID, System.Collections.Hashtable orgData)
    {
        if (orgData == null) return;
        DB.DatabaseTools.UpdateData(orgData, "score", ref Score);

        List<DB.AllianceFortressData> fortressList = DB.DBManager.inst.DB_AllianceFortress.GetByAllianceId(allianceID);
        foreach (DB.AllianceFortressData fortressData in fortressList)
        {
            buildingDataList.Add(fortressData);
        }

        // At most one temple is fetched per alliance. It is added after the fortresses, so
        // GetDataByConfigID checks the fortresses first.
        DB.AllianceTempleData templeData = DB.DBManager.inst.DB_AllianceTemple.GetByAllianceID(allianceID);
        if (templeData != null)
        {
            buildingDataList.Add(templeData);
        }
    }

    /// <summary>
    /// Linear scan that returns the first building whose ConfigId matches, or null when none does.
    /// GetBuildingState turns that null into NotConstruct.
    /// </summary>
    public object GetDataByConfigID(long configID)
    {
        for (int i = 0; i < buildingDataList.Count; i++)
        {
            object data = buildingDataList[i];

            if (data is DB.AllianceFortressData)
            {
                if ((data as DB.AllianceFortressData).ConfigId == configID) return data;
            }
            else if (data is DB.AllianceTempleData)
            {
                if ((data as DB.AllianceTempleData).ConfigId == configID) return data;
            }
        }
        return null;
    }

    /// <summary>
    /// Sums AcOre over every listed building. For example, fortresses holding 300 and 200 plus a
    /// temple holding 50 give 550. Returns 0 when nothing was loaded.
    /// </summary>
    public long GetCurrentOre()
    {
        long ore = 0;
        for (int i = 0; i < buildingDataList.Count; i++)
        {
            object data = buildingDataList[i];
            ore += GetBuildingCurrentOre(data);
        }
        return ore;
    }

    /// <summary>
    /// Returns a default-constructed Coordinate for null or for an unrecognised object.
    /// </summary>
    public static Coordinate GetBuildingLocation(object data)
    {
        if (data is DB.AllianceFortressData)
        {
            DB.AllianceFortressData fortress = data as DB.AllianceFortressData;
            return fortress.Location;
        }
        else if (data is DB.AllianceTempleData)
        {
            DB.AllianceTempleData temple = data as DB.AllianceTempleData;
            return temple.Location;
        }
        return new Coordinate();
    }

    /// <summary>
    /// Ore loss comes first: a building losing ore (speed above 0) counts as fighting whatever its
    /// construction string says. It is SelfFight when AcOwnerAllianceID equals the player's
    /// alliance. Otherwise "unComplete" and "building" map to their states, and any other string,
    /// including null, gives Constructed.
    /// </summary>
    public static State GetBuildingState(object data)
    {
        if (data == null) return State.NotConstruct;
        if (data is DB.AllianceFortressData)
        {
            DB.AllianceFortressData fortress = data as DB.AllianceFortressData;
            if (fortress.GetOreLostSpeed() > 0)
            {
                if (fortress.AcOwnerAllianceID == PlayerData.inst.userData.allianceId)
                    return State.SelfFight;
                return State.Fight;
            }

            switch (fortress.State)
            {
                case "unComplete": return State.Uncompleted;
                case "building": return State.Constructing;
                default: return State.Constructed;
            }
        }
        else if (data is DB.AllianceTempleData)
        {
            DB.AllianceTempleData temple = data as DB.AllianceTempleData;
            if (temple.GetOreLostSpeed() > 0)
            {
                if (temple.AcOwnerAllianceID == PlayerData.inst.userData.allianceId)
                    return State.SelfFight;
                return State.Fight;
            }

            switch (temple.State)
            {
                case "unComplete": return State.Uncompleted;
                case "building": return State.Constructing;
                default: return State.Constructed;
            }
        }
        return State.NotConstruct;
    }

    /// <summary>
    /// Returns 0 for null or unrecognised objects, so GetCurrentOre can add every entry without
    /// checking it first.
    /// </summary>
    public static long GetBuildingCurrentOre(object data)
    {
        if (data is DB.AllianceFortressData)
        {
            DB.AllianceFortressData fortress = data as DB.AllianceFortressData;
            return fortress.AcOre;
        }
        else if (data is DB.AllianceTempleData)
        {
            DB.AllianceTempleData temple = data as DB.AllianceTempleData;
            return temple.AcOre;
        }
        return 0;
    }
    
    /// <summary>
    /// Returns 0 for null or unrecognised objects, which GetBuildingState reads as "not losing
    /// ore".
    /// </summary>
    public static long GetBuildingOreLostSpeed(object data)
    {
        if (data is DB.AllianceFortressData)
        {
            DB.AllianceFortressData fortress = data as DB.AllianceFortressData;
            return fortress.GetOreLostSpeed();
        }
        else if (data is DB.AllianceTempleData)
        {
            DB.AllianceTempleData temple = data as DB.AllianceTempleData;
            return temple.GetOreLostSpeed();
        }
        return 0;
    }
}
