/*
 * Shows one boost category. BoostContainerData builds the list of boost entries for a category and
 * tracks which ones are running. BoostContainer sets the section title and lays out one pooled
 * BoostMenuItem per entry in a grid. Normal categories take one entry per boost type from the
 * item-to-boost config, with the alert boost moved to second place; alliancetemple uses four fixed
 * temple skills. The data object listens to job events or alliance magic events and raises
 * OnUpdateBoostState for each entry whose running state changed. Once the grid has repositioned,
 * the container passes this on through OnRepositionHandler.
 */
using System;
using System.Collections.Generic;
using Logic;
using Logic.PropertyContainer;
using UI;
using UnityEngine;


public class BoostContainer : MonoBehaviour
{
	public BoostMenuItem itemPrefab;
	public UILabel title;
	/// <summary>
	/// Set by SetData; UpdateUI reads it with no null check.
	/// </summary>
	private BoostContainerData _data;

	/// <summary>
	/// Called after a grid reposition that follows UpdateUI.
	/// </summary>
	public Action OnRepositionHandler;
	private bool isAdd = false;

	public GameObject itemRoot;
	public UIGrid grid;
	private BetterList<BoostMenuItem> _items = new BetterList<BoostMenuItem>();
	private BetterList<GameObject> lines = new BetterList<GameObject>();
	private GameObjectPool pools = new GameObjectPool();
	void Awake()
	{
		// The pool is set up in Awake, so it must exist before SetData builds any rows.
		pools.Initialize(itemPrefab.gameObject, itemRoot);
	}
	public void SetData(BoostContainerData data)
	{
		_data = data;
		UpdateUI();

	}

	public void OnClickHandler()
	{
	}

	private void UpdateUI()
	{
        // The title key is built from the category, for example category X gives
        // "boost_category_X"; alliancetemple uses the spells key instead.
        if (_data.Type == BoostCategory.alliancetemple) title.text = Utils.XLAT("boost_category_spells");
        else title.text = Utils.XLAT("boost_category_" + _data.Type.ToString());
        // Returns the previous rows to the pool before building the new ones.
        Clear();
        List<BuffUIData> subBoosts = _data.GetSubBoost();
        List<BuffUIData> tempList = new List<BuffUIData>(subBoosts);


        itemPrefab.gameObject.SetActive(true);
        int i = 0;
        foreach (var buffData in tempList)
        {
            GameObject instance = pools.AddChild(grid.gameObject);
            BoostMenuItem item = NGUITools.AddMissingComponent<BoostMenuItem>(instance);

            item.SetBoostItem(buffData, _data);
            item.ower = this;
            ++i;
            // Hides the divider on the last row. With three entries, i takes the values 1, 2 and
            // 3, so only the third row gets false.
            item.SetLineVisiable(i != subBoosts.Count);
            _items.Add(item);
        }
        itemPrefab.gameObject.SetActive(false);
        grid.Reposition();
        // Subscribed after the Reposition call, so the handler runs on a later reposition of the
        // grid; OnRestComplete then unsubscribes itself, so it fires once.
        grid.onReposition += OnRestComplete;
    }
    
	private void OnRestComplete()
	{
		grid.onReposition -= OnRestComplete;
		if (OnRepositionHandler != null)
			OnRepositionHandler();
	}

	public void Clear()
	{
		foreach (BoostMenuItem item in _items)
		{
			item.gameObject.SetActive(false);
			// Each item is cleared before its object goes back to the pool for reuse.
			item.Clear();
			pools.Release(item.gameObject);
		}
		lines.Clear();
		_items.Clear();
	}
}

public class BoostContainerData
{
    public BoostCategory Type;
    /// <summary>
    /// Raised with the boost type of each entry that starts or stops running, as found by
    /// RefreshBoostState.
    /// </summary>
    public event Action<BoostType> OnUpdateBoostState;
    //是否为空
    public bool IsEmpty()
    {
	    return _buffDatas.Count == 0;
	}

    //当前正在启动的Boost
    private List<BuffUIData> _CurrentStartBoosts = new List<BuffUIData>();
    /// <summary>
    /// Entries in display order; GetSubBoost hands out this same list, not a copy.
    /// </summary>
    private List<BuffUIData> _buffDatas = new List<BuffUIData>();
    

    public BoostContainerData(BoostCategory Type)
    {
        this.Type = Type;
        Init();
    }

	public List<BuffUIData> GetSubBoost()
	{
		return _buffDatas;
	}
    //生成数据
    private void Init()
    {
	    

	    // Used as a set, so only the first config entry of each BoostType becomes an entry.
	    Dictionary<BoostType, bool> boostTypes = new Dictionary<BoostType, bool>();
	    _CurrentStartBoosts = new List<BuffUIData>();
	    BuffFromItemData alertBuff = null;
        if (Type != BoostCategory.alliancetemple)
        {
            foreach (BoostStaticInfo info in ConfigManager.inst.DB_Boosts.Item2Boosts.Values)
            {
                if (info.Category == Type)
                {
	                if (!boostTypes.ContainsKey(info.Type))
	                {
		                BuffFromItemData buff = new BuffFromItemData();
		                buff.Data = info;
		                buff.Refresh();
		                if (info.Type == BoostType.alert)
			                alertBuff = buff;
		                boostTypes.Add(info.Type, true);
		                if (buff.IsRunning())
		                {
			                _CurrentStartBoosts.Add(buff);
		                }
		                _buffDatas.Add(buff);
	                }
                }
            }
            if (alertBuff != null)
            {
	            _buffDatas.Remove(alertBuff);
	            // The alert entry is moved to index 1; Insert at 1 needs at least one other entry
	            // left after the removal.
	            _buffDatas.Insert(1, alertBuff);
            }
	      
            // Job events are subscribed only for normal categories and magic events only for
            // alliancetemple. Clear removes all four handlers, and removing a handler that was
            // never added leaves an event unchanged.
            JobManager.Instance.OnJobCreated += OnJobCreate;
            JobManager.Instance.OnJobRemove += OnJobRemove;

        }
        else
        {
            Create("heal_speed");
            Create("research_speed");
            Create("building_speed");
            Create("gather_speed");

            DB.DBManager.inst.DB_AllianceMagic.onDataCreate += OnMagiceCreate;
            DB.DBManager.inst.DB_AllianceMagic.onDataRemoved += OnMagiceRemove;
            
        }
    }

    private void OnMagiceCreate(DB.AllianceMagicData obj)
    {
        RefreshBoostState();
    }

    private void OnMagiceRemove(DB.AllianceMagicData obj)
    {
        RefreshBoostState();
    }

    /// <summary>
    /// 生成云巢数据
    /// </summary>
    /// <param name="skillType"></param>
    private void Create(string skillType)
    {
        // Looks up each temple skill type in config and stores its internalId as the entry's data.
        TempleSkillInfo skillInfo = ConfigManager.inst.DB_TempleSkill.GetBySkillType(skillType);
        BuffFromAllianceTempleData buffData = new BuffFromAllianceTempleData();
        buffData.Data = skillInfo.internalId;
        buffData.Refresh();

        if (buffData.IsRunning())
        {
            _CurrentStartBoosts.Add(buffData);
        }
        _buffDatas.Add(buffData);
    }

    public void Clear()
    {
        JobManager.Instance.OnJobCreated -= OnJobCreate;
        JobManager.Instance.OnJobRemove -= OnJobRemove;
        DB.DBManager.inst.DB_AllianceMagic.onDataCreate -= OnMagiceCreate;
        DB.DBManager.inst.DB_AllianceMagic.onDataRemoved -= OnMagiceRemove;
        _buffDatas.Clear();
        _CurrentStartBoosts.Clear();
    }

    private void OnJobRemove(long jobId)
    {
        RefreshBoostState();
    }

    private void RefreshBoostState()
    {
        // Compares each entry's running state with _CurrentStartBoosts and raises the event only
        // on a change. For example, an entry now running but not in the list is added and
        // reported, while one running and already listed is ignored.
        for (int i = 0; i < _buffDatas.Count; i++)
        {
            BuffUIData data = _buffDatas[i];
            if (data.IsRunning())
            {
                //如果之前没有的话,那么刷新,其他的都不用
                if (!_CurrentStartBoosts.Contains(data))
                {
                    _CurrentStartBoosts.Add(data);
                    if (OnUpdateBoostState != null)
                        OnUpdateBoostState(data.Type);
                }
            }
            else
            {
                //如果之前有，那么移除， 如果之前没有，那么不用管
                if (_CurrentStartBoosts.Contains(data))
                {
                    _CurrentStartBoosts.Remove(data);
                    if (OnUpdateBoostState != null)
                        OnUpdateBoostState(data.Type);
                }
            }
        }
    }

    public float GetProgreeValue(BoostType type)
    {
        JobHandle job = GetJob(type);
        if (job != null)
        {
            // Fraction of time left: 30 left of a 120 duration gives 0.25. With no job, the method
            // returns 0.
            float progress = job.LeftTime() / (float)job.Duration();
            return progress;
        }

        return 0f;
    }

    private JobHandle GetJob(BoostType type)
    {
        // The job is found by mapping the boost type to a job event class, and one job of that
        // class is taken.
        JobEvent e = Utils.BoostType2JobEvent(type);
        JobHandle job = JobManager.Instance.GetSingleJobByClass(e);
        return job;
    }

    public long GetBoostRemainTime(BoostType type)
    {
        JobHandle job = GetJob(type);
        if (job != null)
        {
            return job.LeftTime();
        }
        // Returns 0 when no matching job exists.
        return 0;
    }

    private void OnJobCreate(long jobId)
    {
        RefreshBoostState();
    }

}
