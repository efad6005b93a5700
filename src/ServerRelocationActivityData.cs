/*
 * Holds the decoded state of one relocation activity: the kingdoms taking part and their war
 * states, a stronghold level, a minimum registration-day value, and whether this record is the
 * inbound or outbound one. DecodeCustom rebuilds all of it from a server Hashtable. IsStart then
 * combines the base activity check with whether the player's own kingdom is in the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ServerRelocationActivityData : ActivityBaseData
{
    public enum ServerState
    {
        Peace,
        Warring,
        InWar,
    }

    public long StrongholdLevel;
    // 指挥官准入注册天数
    public long MinRegisterDay;

    public List<ServerRelocationData> DataList = new List<ServerRelocationData>();

    public bool IsIn
    {
        get;
        private set;
    }

    /// <summary>
    /// A null source returns early and keeps the previous data. Otherwise DataList is cleared and
    /// rebuilt, so kingdoms missing from the new payload disappear.
    /// </summary>
    public void DecodeCustom(Hashtable source, bool isIn)
    {
        if (source == null)
            return;

        base.Decode(source);
        this.IsIn = isIn;

        DataList.Clear();

        if (source.ContainsKey("kingdom_list"))
        {
            Hashtable list = source["kingdom_list"] as Hashtable;

            if (list != null)
            {
                foreach (object key in list.Keys)
                {
                    // Keys and values are parsed as text, so a non-numeric entry throws here.
                    long worldID = long.Parse(key.ToString());
                    long state = long.Parse(list[key].ToString());
                    ServerRelocationData data = new ServerRelocationData();
                    data.WorldID = worldID;
                    // The numeric state maps by enum position: 0 is Peace, 1 is Warring and 2 is
                    // InWar.
                    data.State = (ServerState)((int)state);
                    DataList.Add(data);
                }
                // Sorts by ascending world ID, for example 12 before 30.
                DataList.Sort((a, b) => { return (int)(a.WorldID - b.WorldID); });
            }
        }

        DB.DatabaseTools.UpdateData(source, "stronghold_level", ref this.StrongholdLevel);
        DB.DatabaseTools.UpdateData(source, "min_reg_time", ref this.MinRegisterDay);
    }

    /// <summary>
    /// 判断当前活动是否开启
    /// 需要同时满足活动进行中，且自己的服于活动中
    /// </summary>
    public override bool IsStart()
    {
        // The result is true only if at least one listed kingdom is the player's own, so an empty
        // list always gives false.
        bool isMyKingdom = false;
        for (int i = 0; i < DataList.Count; i++)
        {
            ServerRelocationData data = DataList[i];
            if (ServerRelocationManager.Instance.IsMyKingdom(data.WorldID))
            {
                isMyKingdom = true;
            }
        }
        return base.IsStart() && isMyKingdom;
    }
}
