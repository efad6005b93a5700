/*
 * Holds one quest's server state, namely its id, status, type and category, decoded from a
 * Hashtable that QuestDB passes in. Config info is looked up from the id on every Info read, while
 * the present and the reward agent are built on first access and then cached. Status is compared
 * elsewhere against QUEST_PROGRESS, QUEST_COMPLETE and QUEST_CLAIM, and Claim sets the last of
 * these locally.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;
using System.Collections;
using DB;

[StructLayout(LayoutKind.Sequential)]
public class QuestData2 : BaseData
{
    /// <summary>
    /// Hashtable keys; QUEST_ID, STATUS, TYPE and CATEGORY are the ones Decode reads.
    /// </summary>
    public struct Params
    {
        public const string KEY = "user_quest";
        public const string UID = "uid";
        public const string QUEST_ID = "quest_id";
        public const string STATUS = "status";
        public const string TYPE = "type";
        public const string CATEGORY = "category";
    }

	public const int QUEST_TYPE_RECOMMEND = 1;
	public const int QUEST_TYPE_BRANCH = 2;

	public const int QUEST_PROGRESS = 0;
	public const int QUEST_COMPLETE = 1;
	public const int QUEST_CLAIM = 2;
    //增加 CATEGORY QuestMissionText的索引值
    public const string CATEGORY_BUILD = "build";
    public const string CATEGORY_TAIN = "train";
    public const string CATEGORY_PVE = "pve";
    public const string CATEGORY_PVP = "pvp";
	public const string CATEGORY_RESEARCH = "research";
	public const string CATEGORY_ALLAINCE_JOIN = "alliance_join";
	public const string CATEGORY_ALLAINCE_HELP = "alliance_help";
	public const string CATEGORY_RESOURCE_COLLECT = "resource_collect";
	public const string CATEGORY_RESOURCE_RATE = "resource_rate";
	
	public const string CATEGORY_RESOURCE = "resource";
	public const string CATEGORY_LEGEND_RECRUITE = "legend_recruit";
	public const string CATEGORY_LEGEND_SKILL_UPGRADE = "legend_skill_up";
	public const string CATEGORY_LEGEND_XP_ITEM_USE = "legend_xp_item";
    public const string CATEGORY_ALLIANCE_QUEST = "legend_quest";

    public const string CATEGORY_DRAGON = "dragon";

    public const string CATEGORY_WISH_WELL = "wish_well";       //投许愿池

    public const string CATEGORY_WISH = "wish";       //投许愿池

	public const string CATEGORY_PLACE = "place";       //搜索商店

	public const string CATEGORY_LORD = "lord";       //英雄的升级
	public const string CATEGORY_EQUIP = "equip";       //装备升级

	public const string CATEGORY_HEAL = "cure_wounded";       //伤兵治疗
	public const string CATEGORY_DONATE = "donate";       //捐赠联盟

	public const string CATEGORY_PORTAL = "portal";       //小地图的传送点
	public const string CATEGORY_TELE = "tele";       //领土传送

	public const string CATEGORY_REWARD = "reward";       //领取奖励

    public const string CATEGORY_WOUNDED = "wounded";

	public  const string CATEGORY_COMMUNITY = "goto_facebook";
    #region Quest Service Constants
    public const string CATEGORY_DK_ARENA = "dragon_knight_arena";
    #endregion
    /// <summary>
    /// Static and not readonly, so code elsewhere can reassign it; QuestDB treats ids equal to it
    /// as absent.
    /// </summary>
    public static int INVALID_ID;
    /// <summary>
    /// Type threshold: QuestDB treats types above it as group quests and counts completed quests
    /// only below it.
    /// </summary>
    public static int GROUP_QUEST_BEGIN_TYPE = 300;



	private long questId = INVALID_ID;
	private long _state = 0;
	private long _type;
	private string _category;
	private List<BaseRequirement> _baseRequires = null;
	private QuestInfo _info;
	private QuestRewardAgent _agent;
    private BasePresent _present;
    


	public long QuestID
	{
		get {
			return questId;
		}
	}

	public long Status
	{
		get {
			return _state;
		}
	}

	public long Type
	{
		get {
			return _type;
		}
	}

	public QuestInfo Info
	{
		get {
			return ConfigManager.inst.DB_Quest.GetData (questId);	
		}
	}

	/// <summary>
	/// Changes only the local status; no event is raised and no request is sent here.
	/// </summary>
	public void Claim()
	{
		_state = QUEST_CLAIM;
	}

	public bool Decode(object orgData, long updateTime)
	{
        bool ischange = false;
        // The update-time check runs first, so stale data returns false before the Hashtable is
        // read.
        if (!CheckAndResetUpdateTime(updateTime))
        {            
            return false;
        }
        
        if (orgData == null) 
			return false;
		
		var hashObject = orgData as Hashtable;
		if(hashObject == null) 
			return false;

        // Using |= keeps every UpdateData call running, so all four fields are refreshed even
        // after one reports a change; the result is true if any changed.
        ischange |= DatabaseTools.UpdateData(hashObject, Params.QUEST_ID, ref questId);
        ischange |= DatabaseTools.UpdateData(hashObject, Params.STATUS, ref _state);
        ischange |= DatabaseTools.UpdateData(hashObject, Params.TYPE, ref _type);
        ischange |= DatabaseTools.UpdateData(hashObject, Params.CATEGORY, ref _category);

		return ischange;
	}

	public string Category
	{
		get
		{
			return _category;
		}
	}

	/// <summary>
	/// Built once from the config category and then kept; the same QuestID is passed as both ids to
	/// the factory calls.
	/// </summary>
	public BasePresent Present
	{
		
		get {
            if (_present == null)
            {
                string category = Info.Category;
                _present = BasePresent.Create(category, QuestID, QuestID);
                _present.Data = PresentDataFactory.Instance.CreateData(PresentData.DataType.Quest, QuestID, QuestID);
            }
            return _present;

		}
	}

	/// <summary>
	/// Returns -1 for null, a non-Hashtable or a missing quest_id; a value that doesn't parse
	/// leaves TryParse's 0 instead.
	/// </summary>
	public static long GetInternalId(object orgData)
	{
		if(orgData == null) 
			return -1;
		
		var hashObject = orgData as Hashtable;
		if(hashObject == null) 
			return -1;

		long internalId = -1;
		if(hashObject.ContainsKey("quest_id"))
		{
			long.TryParse(hashObject["quest_id"].ToString(), out internalId);
		}
		return internalId;
	}

	public List<BaseRequirement> BaseRequires
	{
		get 
		{
			return _baseRequires;
		}
	}

	/// <summary>
	/// Created on first read with this quest's id; later reads reuse it even if Decode later
	/// changes questId.
	/// </summary>
	public QuestRewardAgent RewardAgent
	{
		get 
		{
			if(_agent == null)
				_agent = new QuestRewardAgent(questId);
			return _agent;
		}
	}

	public List<QuestReward> Rewards
	{
		get 
		{
			return RewardAgent.Rewards;
		}
	}
}
