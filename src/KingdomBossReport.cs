/*
 * Plain data classes that a kingdom boss report is read into: the report, its content, both
 * members and per-member troop details. Coordinates are stored as strings, and the site and
 * fullname properties build display text from them.
 */
using System.Collections;
using System.Collections.Generic;

public class KingdomBossReport
{
    /// <summary>
    /// Report payload; the rest of the report shape is these nested classes.
    /// </summary>
    public KingdomBossReportContent data;
}

public class KingdomBossReportContent
{
    public string k;
    public string x;
    public string y;

    public KingdomBossMember attacker;
    public List<KingdomBossMemberDetail> attacker_troop_detail;

    public KingdomBossMember defender;

    /// <summary>
    /// Gives "K: 1 X: 2 Y: 3" for k = "1", x = "2" and y = "3". Null parts add nothing.
    /// </summary>
    public string site
    {
        get
        {
            return "K: " + k + " X: " + x + " Y: " + y;
        }
    }
}

public class KingdomBossMember
{
    public string k;
    public long uid;
    public string x;
    public string y;

    public string name;
    public string acronym;
    public string portrait;
    public string icon;
    public int lord_title;

    public long start_total_troops;

    public long end_total_troops;

    public long kill_total_troops;

    public long original_total_troops;

    /// <summary>
    /// Puts the acronym in parentheses before the name, as in "(ABC)Name", and gives just the name
    /// when the acronym is null.
    /// </summary>
    public string fullname
    {
        get
        {
            if (acronym != null)
            {
                return "(" + acronym + ")" + name;
            }
            return name;
        }
    }

    public string site
    {
        get
        {
            return "K: " + k + " X: " + x + " Y: " + y;
        }
    }
}

public class KingdomBossMemberDetail
{
    public string k;
    public string x;
    public string y;

    /// <summary>
    /// Here uid is a string, while KingdomBossMember keeps it as a long.
    /// </summary>
    public string uid;
    public string name;
    public string acronym;
    public string portrait;
    public string icon;

    public Hashtable start_troops;
    public Hashtable kill_troops;
    public Hashtable end_troops;
    public Hashtable dragon;

    public string fullname
    {
        get
        {
            if (acronym != null)
            {
                return "(" + acronym + ")" + name;
            }
            return name;
        }
    }

    public string site
    {
        get
        {
            return "K: " + k + " X: " + x + " Y: " + y;
        }
    }
}
