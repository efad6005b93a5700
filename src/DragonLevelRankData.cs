/*
 * Player rank entry that adds a dragon level and dragon experience, and whose icon path comes from
 * the inherited Portrait value through the user-data portrait lookup.
 */
using UnityEngine;

public class DragonLevelRankData : PlayerRankData
{
    public DragonLevelRankData()
    {
    }

    public long DragonLevel
    {
        get;
        set;
    }

    public long DragonExp
    {
        get;
        set;
    }

    public override string Image
    {
        get
        {
            return DB.UserData.GetPortraitIconPath(Portrait);
        }
    }
}
