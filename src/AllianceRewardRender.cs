/*
 * Plain data holders for alliance reward screens: a raw reward payload (rank, reward entries,
 * member scores keyed by string, and users who left), plus per-row UI data for member and reward
 * items.
 */
using System.Collections.Generic;


#region 数据结构
public class AllianceRewardStruct
{
    public int item_id;
    public int index;
    public long uid;
}

public class AllianceRewardData
{
    // 联盟排名信息
    public string rank;

    // 联盟奖励列表
    public List<AllianceRewardStruct> reward_list;

    // u玩家联盟贡献列表
    public Dictionary<string,string> member_scores;

    // 玩家是否主动退出联盟
    public List<string> leave_users;
}


//Alliance Member Item UI Data
public class AllianceMemberItemData
{
    public long uid;
    public long title;
    public string name;
    public long score;

    /// <summary>
    /// Any one of these three flags greys out the row in AllianceMemberItemRender.GrayOutItem.
    /// </summary>
    public bool hasBeenDistributed;
    public bool hasLeftAlliace;
	public bool hasNotContributed;
}

//Alliance Reward item UI data
public class AllianceRewardItemData
{
    public ItemStaticInfo itemInfo;
    public long uid;
    public int count;
    public int index;
    public int itemId;
}

#endregion
