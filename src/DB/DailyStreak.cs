/*
 * Holds one player's daily streak record, filled from a Hashtable of keyed values. Decode first
 * resets every field through Clear, so a null or non-table input leaves a zeroed record with the
 * chest unavailable.
 */
using UnityEngine;
using System.Collections;

namespace DB
{
    public struct DailyStreak
    {
        public enum ChestStatus {opened, unopened, unavailable }
        public struct Params
        {
            public const string STREAK = "streak";
            public const string CHEST_STATUS = "chest_status";
            public const string START_TIME = "timestamp";
        }

        public long streak;
        public ChestStatus status;
        public long startTime;

        public void Decode(System.Object orgData)
        {
            Clear();
            if (orgData == null) return;

            Hashtable properties = orgData as Hashtable;
            if (properties == null) return;

            // Only streak and start time are read from the table; status keeps the unavailable
            // value set by Clear.
            DatabaseTools.UpdateData(properties, Params.STREAK, ref streak);
            DatabaseTools.UpdateData(properties, Params.START_TIME, ref startTime);
        }

        public void Clear() 
        { 
            streak = 0; 
            status = ChestStatus.unavailable; 
            startTime = 0;
        }
    }
}
