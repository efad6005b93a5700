/*
 * Holds a player's id, name, icon URL and level, and turns them to and from a comma-separated
 * line. encode writes the four fields in order, and decodeFromString splits a line and fills
 * fields by position.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Sequential layout keeps the fields in declared order for interop marshaling.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public class PlayerInfo
{    
    public const int  INVALIED_USER_ID = -1;

    public  long    uid;
    public  string  userName;
    public  string iconURL;
    public  int promitionLevel;
    /// <summary>
    /// uid keeps the default 0 here.
    /// </summary>
    public PlayerInfo()
    {
        userName = string.Empty;
        iconURL = string.Empty;
        promitionLevel = 0;
    }
    public PlayerInfo(long inUid)
    {
        uid = inUid;
        // A user with only an id gets a placeholder name built from it, such as "Player 42" for
        // uid 42.
        userName = string.Format("Player {0}", inUid);
        iconURL = string.Empty;
        promitionLevel = 0;
    }

    public override string ToString()
    {
        return string.Format("[PlayerInfo] uid : {0} ; name : {1} ; iconURL : {2} ; level : {3}",
                             uid.ToString(),
                             userName,
                             iconURL,
                             promitionLevel.ToString());
    }

    /// <summary>
    /// Fields are joined unescaped in the order that decodeFromString reads them. For example, uid
    /// 42, name "A", empty icon and level 3 give "42,A,,3".
    /// </summary>
    public string encode()
    {
        return string.Format("{0},{1},{2},{3}",
                             uid.ToString(),
                             userName,
                             iconURL,
                             promitionLevel);
    }

    /// <summary>
    /// Empty fields are kept, so every field stays at its own position.
    /// Fields that are missing keep their current values.
    /// </summary>
    public void decodeFromString(string data)
    {
        string[] ss = data.Split(new char[] { ',' }, StringSplitOptions.None);
        if(ss.Length > 0)
        {
            // TryParse writes 0 on failure, so a bad id field resets uid to 0.
            long.TryParse(ss[0], out uid);
        }
        if (ss.Length > 1)
        {
            userName = ss[1];
            if(string.IsNullOrEmpty(userName))
            {
                // The placeholder uses the uid parsed just above. For example, "42,,x,3" gives the
                // name "Player 42".
                userName = string.Format("Player {0}", uid);
            }
        }
        if(ss.Length > 2)
        {
            iconURL = ss[2];
        }
        if(ss.Length > 3)
        {
            // An unparsable level becomes 0.
            int.TryParse(ss[3], out promitionLevel);
        }
    }
}
