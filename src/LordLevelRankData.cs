/*
 * Player rank entry that adds a lord level and lord experience, with its icon path taken from the
 * inherited Portrait value.
 */
using UnityEngine;

public class LordLevelRankData : PlayerRankData
{
    public LordLevelRankData()
    {
    }

    public long LordLevel
    {
        get;
        set;
    }

    public long LordExp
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
