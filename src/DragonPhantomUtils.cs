/*
 * Static helpers for the dragon shadow: whether the feature is unlocked, when the current shadow
 * ends and how long it has left, and which dragon type is the shadow. The end time comes from the
 * job that the player's dragon record points to, and the remaining time is measured against server
 * time.
 */
using System;
using UnityEngine;

public static class DragonPhantomUtils
{
    public static bool CheckPhantomAvailable()
    {
        bool haveDragon = PlayerData.inst.dragonData != null;

        long levelRequire = ConfigManager.inst.DB_GameConfig.GetData("dragon_shadow_lair_level_min").ValueLong;
        long levelLair = CityManager.inst.GetHighestBuildingLevelFor("dragon_lair");
        
        // Needs a dragon and a highest dragon lair level at or above the configured minimum; for
        // example a minimum of 10 and a lair at level 9 gives false.
        return haveDragon && levelLair >= levelRequire;
    }

    public static long GetPhantomLeftTime()
    {
        long phantomEndTime = GetPhantomEndTime();

        // 0 means no dragon record or no job, so no shadow is active.
        if (phantomEndTime <= 0L)
        {
            return 0L;
        }
        // Clamped at zero, so an expired shadow gives 0; for example an end of 1000 at server time
        // 1200 gives 0, not -200.
        return Math.Max(phantomEndTime - NetServerTime.inst.ServerTimestamp, 0L);
    }

    public static long GetPhantomEndTime()
    {
        DB.DragonData dragonData = DB.DBManager.inst.DB_Dragon.Get(PlayerData.inst.uid);
        if (dragonData == null)
        {
            return 0L;
        }

        JobHandle job = JobManager.Instance.GetJob(dragonData.PhantomJobID);
        if (job == null)
        {
            return 0L;
        }
        return job.EndTime();
    }

    public static bool IsPhantomDragon(long type)
    {
        // True only for type 2.
        return type == 2L;
    }
}
