/*
 * Keeps the player's quests in memory, keyed by quest id, and derives the views the quest UI
 * reads. Server data enters as Hashtables through Add, Update and UpdateDatas and leaves through
 * Remove and RemoveDatas. Each change is announced through the onData events, and the created,
 * updated and pre-removal events also raise onDataChanged. The recommend, common and group views
 * are rebuilt from the dictionary on every read into lists the store reuses, so a list a caller
 * holds changes on the next read.
 */
using System.Collections.Generic;
using System.Collections;
using DB;

public class QuestDB
{
	/// <summary>
	/// Keys are the quest ids decoded from server data; Add skips an id that is already present.
	/// </summary>
	private Dictionary<long, QuestData2> _datas = new Dictionary<long, QuestData2>();


    private QuestData2 _recommendQuest = null;

	private List<QuestData2> _commonQuests = new List<QuestData2>();

    public System.Action<long> onDataChanged;                          //Changed, created, updated or removed
    public System.Action<long> onDataCreated;
    public System.Action<long> onDataUpdated;
    public System.Action<long> onDataRemove;
    public System.Action<long> onDataRemoved;         //Removed

    private List<QuestData2> _groupQuests = new List<QuestData2>();

	public long GetMemorySize()
	{
		return DatabaseUtils.GetMemorySize (typeof(QuestData2), _datas.Count);
	}

	/// <summary>
	/// When several quests have the recommend type, the last one the dictionary enumeration reaches
	/// is returned; with none, null.
	/// </summary>
	public QuestData2 RecommendQuest
	{
		get
		{
			var e = _datas.GetEnumerator();
			_recommendQuest = null;
			while (e.MoveNext())
            {
                
                if (e.Current.Value.Type == QuestData2.QUEST_TYPE_RECOMMEND)
                {
                    _recommendQuest = e.Current.Value;
                }
            }
			return _recommendQuest;
		}
	}

	/// <summary>
	/// Counts completed quests whose type is below the group threshold, claimed ones excluded, then
	/// adds the timer-quest store's complete count.
	/// </summary>
	public int CompletedCount
    {
        get
        {
            int ret = 0;
            var e = _datas.GetEnumerator();
            while (e.MoveNext())
            {
                if (e.Current.Value.Status == QuestData2.QUEST_COMPLETE)
                {
                    if (e.Current.Value.Type < QuestData2.GROUP_QUEST_BEGIN_TYPE)
                    {
                        ret++;
                    }
                }
            }

            ret += DBManager.inst.DB_Local_TimerQuest.GetCompleteCount();
            return ret;
        }
	}

	public List<QuestData2> CommonQuests
	{
		get
		{
			var e = _datas.GetEnumerator();
			_commonQuests.Clear();
			while (e.MoveNext())
			{
				if (e.Current.Value.Type == QuestData2.QUEST_TYPE_BRANCH)
					_commonQuests.Add(e.Current.Value);
			}
			
			return _commonQuests;
		}
	}

    /// <summary>
    /// Only types strictly above GROUP_QUEST_BEGIN_TYPE are taken, so a type equal to it is in
    /// neither this view nor CompletedCount.
    /// </summary>
    public List<QuestData2> GroupQuests
    {
        get
        {
            var e = _datas.GetEnumerator();
            _groupQuests.Clear();
            while (e.MoveNext())
            {
                if (e.Current.Value.Type > QuestData2.GROUP_QUEST_BEGIN_TYPE)
                    _groupQuests.Add(e.Current.Value);
            }

			// Unclaimed quests come first, ordered by their config ID parsed to an int, then
			// claimed ones by the same ID. For example, claimed 5, in progress 7 and complete 3
			// sort as 3, 7, 5.
			_groupQuests.Sort(new System.Comparison<QuestData2>((x,y) =>{
				int xid = 0;
				int yid = 0;
				DB.DatabaseTools.UpdateData(x.Info.ID, ref xid);
				DB.DatabaseTools.UpdateData(y.Info.ID, ref yid);

				if(x.Status == QuestData2.QUEST_CLAIM && y.Status == QuestData2.QUEST_CLAIM)
					return xid.CompareTo(yid);
				else if(x.Status == QuestData2.QUEST_CLAIM)
					return 1;
				else if(y.Status == QuestData2.QUEST_CLAIM)
					return -1;
				else
					return xid.CompareTo(yid);
			}));
            return _groupQuests;
        }
    }

	/// <summary>
	/// Returns the first quest in sorted order that isn't complete, so an in-progress quest comes
	/// before a claimed one; null if every quest is complete or there are none.
	/// </summary>
	public QuestData2 FirstUnCompleteGroupQuest
    {
        get
        {
			var groupList = GroupQuests;
			for(int i = 0; i < groupList.Count; ++i)
			{
				if(groupList[i].Status != QuestData2.QUEST_COMPLETE)
				   return groupList[i];
			}

			return null;
        }
    }

    /// <summary>
    /// Returns the Type of the first sorted group quest, not its id, or INVALID_ID when there are
    /// none.
    /// </summary>
    public long CurrentGroupQuestID
    {
        get
        {
            if (GroupQuests.Count > 0)
                return GroupQuests[0].Type;

            return QuestData2.INVALID_ID;
        }
    }

    /// <summary>
    /// True only when every group quest is claimed; an empty list also gives true.
    /// </summary>
    public bool IsGroupQuestsComplete()
    {
        bool ret = true;
        GroupQuests.ForEach(obj => ret &= (obj.Status == QuestData2.QUEST_CLAIM));
        return ret;
    }

    /// <summary>
    /// Counts group quests waiting to be claimed; GroupQuests is rebuilt and re-sorted on each
    /// access here, including every loop step.
    /// </summary>
    public int GroupQuestRedPoint()
    {
        int ret = 0;
        for (int i = 0; i < GroupQuests.Count; i++)
        {
            var quest = GroupQuests[i];
            if (quest.Status == QuestData2.QUEST_COMPLETE)
                ret++;
        }
        return ret;
    }


    public int GroupQuestCompleteCount()
    {
        int ret = 0;
        GroupQuests.ForEach(obj => {
            if (obj.Status == QuestData2.QUEST_COMPLETE || obj.Status == QuestData2.QUEST_CLAIM)
                ret++;
        });
        return ret;
    }

    public void Publish_onDataChanged(long internalId)
    {
        if (onDataChanged != null)
            onDataChanged(internalId);
    }

    public void Publish_onDataCreated(long internalId)
    {
        if (onDataCreated != null)
            onDataCreated(internalId);

        Publish_onDataChanged(internalId);
    }

    public void Publish_OnDataUpdated(long internalId)
    {
        if (onDataUpdated != null)
            onDataUpdated(internalId);

        Publish_onDataChanged(internalId);
    }

    public void Publish_onDataRemove(long internalId)
    {
        if (onDataRemove != null)
            onDataRemove(internalId);

        Publish_onDataChanged(internalId);
    }

    /// <summary>
    /// Unlike the other publishers this one doesn't raise onDataChanged; Remove calls it after the
    /// entry is gone.
    /// </summary>
    public void Publish_onDataRemoved(long internalId)
    {
        if (onDataRemoved != null)
            onDataRemoved(internalId);
    }

	/// <summary>
	/// Returns false for a non-Hashtable, for data that fails to decode or reports no change, for
	/// INVALID_ID and for an id already stored; only a new entry raises onDataCreated.
	/// </summary>
	public bool Add(object orgData, long updateTime)
	{      
		if(orgData == null)
			return false;

		var hashObject = orgData as Hashtable;
		if(hashObject == null)
			return false;

        var data = new QuestData2();
        if (data.Decode(hashObject, updateTime))
		{
            if(data.QuestID != QuestData2.INVALID_ID && _datas.ContainsKey(data.QuestID) == false)
            {
                _datas.Add(data.QuestID, data);
                Publish_onDataCreated(data.QuestID);

                return true;
            }			
		}
		return false;
	}

    /// <summary>
    /// Rejects data without a uid or for another player. A known id is decoded in place and raises
    /// onDataUpdated only if Decode reports a change; an unknown id goes to Add.
    /// </summary>
    public bool Update(object orgData, long updateTime)
    {
        if (orgData == null)
            return false;

        var hashObject = orgData as Hashtable;
        if (hashObject == null)
            return false;

        if (!hashObject.ContainsKey("uid"))
        {
            return false;
        }

        long uid = Utils.TryParseLong(hashObject, "uid");
        if (uid != PlayerData.inst.uid)
        {
            return false;
        }

        long internalId = QuestData2.GetInternalId(hashObject);
        if (internalId == QuestData2.INVALID_ID)
        {
            return false;
        }

        if (_datas.ContainsKey(internalId))
        {
            if (_datas[internalId].Decode(hashObject, updateTime))
            {
                Publish_OnDataUpdated(internalId);
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return Add(orgData, updateTime);
        }
    }

    /// <summary>
    /// Anything other than an ArrayList is ignored, and items that fail are skipped without any
    /// result being collected.
    /// </summary>
    public void UpdateDatas(object orgDatas, long updateTime)
    {
        var arrGroups = orgDatas as ArrayList;
        if (arrGroups == null)
            return;
        for (int i = 0, count = arrGroups.Count; i < count; ++i)
        {
            Update(arrGroups[i], updateTime);
        }
    }

	public QuestData2 Get(long key)
	{
		if(_datas.ContainsKey(key))
		{
			return _datas[key];
		}
		return null;
	}

    public void RemoveDatas(object orgDatas, long updateTime)
    {
        var datas = orgDatas as ArrayList;
        if (datas == null)
            return;

        for (int i = 0, count = datas.Count; i < count; ++i)
        {
            // Each entry's quest_id is parsed and passed to Remove with the shared update time.
            var orgData = datas[i] as Hashtable;
            Remove(Utils.TryParseLong(orgData, "quest_id"), updateTime);
        }
    }

    /// <summary>
    /// An entry whose stored update time rejects updateTime is kept. onDataRemove fires while the
    /// quest can still be fetched with Get, and onDataRemoved after it is gone.
    /// </summary>
    public bool Remove(long internalId, long updateTime)
    {
        if (_datas.ContainsKey(internalId))
        {
            if (_datas[internalId].CheckUpdateTime(updateTime) == false)
            {
                return false;
            }

            Publish_onDataRemove(internalId);

            _datas.Remove(internalId);

            Publish_onDataRemoved(internalId);

            return true;
        }

        return false;
    }

	/// <summary>
	/// The indexer throws KeyNotFoundException for an unknown id; a category with no case yields an
	/// empty string.
	/// </summary>
	public string GetQuestImage(long questID)
	{
		var data = _datas [questID];
		string iconPath = string.Empty;
		switch (data.Category)
		{
		case QuestData2.CATEGORY_BUILD:
				iconPath = "icon_my_city";
				break;
		case QuestData2.CATEGORY_TAIN:
				iconPath = "icon_troop";
				break;
		case QuestData2.CATEGORY_PVE:
				iconPath = "icon_event";
				break;
		case QuestData2.CATEGORY_PVP:
				iconPath = "icon_troop";
				break;
		case QuestData2.CATEGORY_RESEARCH:
				iconPath = "icon_research";
				break;
		case QuestData2.CATEGORY_ALLAINCE_JOIN:
		case QuestData2.CATEGORY_ALLAINCE_HELP:
				iconPath = "icon_alliance";
				break;
		case QuestData2.CATEGORY_RESOURCE_COLLECT:
		case QuestData2.CATEGORY_RESOURCE_RATE:
				iconPath = "icon_my_city";
				break;
		case QuestData2.CATEGORY_LEGEND_RECRUITE:
		case QuestData2.CATEGORY_LEGEND_SKILL_UPGRADE:
		case QuestData2.CATEGORY_LEGEND_XP_ITEM_USE:
				iconPath = "icon_my_city";
				break;
		}

		return iconPath;
	}

	/// <summary>
	/// The live dictionary, not a copy; changes made through it raise no events.
	/// </summary>
	public Dictionary<long, QuestData2> Datas
	{
		get
		{
			return _datas;
		}
    }

	public void ShowInfo()
	{
	}
}
