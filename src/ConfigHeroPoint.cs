/*
 * Keeps per-level hero data, keyed by level text through the "_level" member and by internal id,
 * and converts experience to a level. Clear sets both dictionaries to null. The two
 * GetHeroPointData methods check for null, while MaxLevel, the indexer and LevelForXP need a built
 * table. LevelForXP expects level keys "1" through MaxLevel to all be present.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigHeroPoint
{
    private Dictionary<long, HeroPointData> dicByHeroLevel;
    private Dictionary<string, HeroPointData> datas;
    private ConfigParse parse = new ConfigParse();

    /// <summary>
    /// Equals the number of rows, so levels are taken to run 1 to Count with no gaps.
    /// </summary>
    public int MaxLevel
    {
        get
        {
            return datas.Count;
        }
    }

    public void BuildDB(object res)
    {
        parse.Parse<HeroPointData, string>(res as Hashtable, "_level", out datas, out dicByHeroLevel);
    }

    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }

        if (dicByHeroLevel != null)
        {
            dicByHeroLevel.Clear();
            dicByHeroLevel = null;
        }
    }

    public HeroPointData GetHeroPointData(long internalId)
    {
        if (dicByHeroLevel != null && dicByHeroLevel.ContainsKey(internalId))
        {
            return dicByHeroLevel[internalId];
        }
        return null;
    }

    public HeroPointData GetHeroPointData(string id)
    {
        if (datas == null)
        {
            return null;
        }
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    public HeroPointData this[long level]
    {
        get
        {
            // The level number is turned into text because datas is keyed by the "_level" string.
            if (datas.ContainsKey(level.ToString()))
            {
                return datas[level.ToString()];
            }
            return null;
        }
    }

    /// <summary>
    /// Returns the highest level whose successor still needs more than xp, treating each
    /// ExperienceRequired as the total needed to reach that level. Example with level 2 at 100 and
    /// level 3 at 250 out of three rows: 150 returns 2, 50 returns 1 and 300 returns 3. A missing
    /// level key makes the dictionary read throw.
    /// </summary>
    public int LevelForXP(long xp)
    {
        int i = 1;
        for (; i < MaxLevel; i++)
        {
            if (xp < datas[(i + 1).ToString()].ExperienceRequired)
            {
                return i;
            }
        }
        return i;
    }
}
