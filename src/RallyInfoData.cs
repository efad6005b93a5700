/*
 * Base for rally panel data. Create chooses the subclass by id: a rally record gives
 * NormalRallyInfoData, otherwise an NPC march gives KnightRallyInfoData, otherwise null. Callers
 * drive it through Refresh, which calls Prepare while IsInit is false. Subclasses may leave
 * Prepare unfinished while data loads and come back in through Refresh. Once IsInit is true, each
 * Refresh calls Process and fires OnInitCompleteHandler one time. OnPrepareFail reports a missing
 * record. The remaining members are plain values for the UI.
 */
using System.Collections.Generic;
using DB;

public class RallyInfoData
{
    public enum RallyDataType
    {
        None,
        PVP,
        GVE,
        RAB,
        Building,
        Knight,
    }

    public enum RallyDataSubType
    {
        None,
        SuperPVP,
    }

    /// <summary>
    /// Fired once, then cleared. A handler assigned later fires on the next Refresh that finds
    /// IsInit true.
    /// </summary>
    public System.Action OnInitCompleteHandler;
    public event System.Action OnPrepareFail;
    private RallyDataType _type;
    private RallyDataSubType _subType;
    /// <summary>
    /// -1 is the default that NormalRallyInfoData also uses as its lower clamp.
    /// </summary>
    private long _desTroopCount = -1;
    private List<DB.MarchData> marchList = new List<DB.MarchData>();

    private static RallyInfoData CreateByRallyId(long rallyId)
    {
        DB.RallyData rallyData = DBManager.inst.DB_Rally.Get(rallyId);
        if (null == rallyData)
        {
            return null;
        }

        RallyInfoData rallyInfoData = new NormalRallyInfoData();
        rallyInfoData.DataID = rallyId;
        return rallyInfoData;
    }

    protected void DispatchPrepareFail()
    {
        if (OnPrepareFail != null)
        {
            OnPrepareFail();
        }
    }

    /// <summary>
    /// The rally table is checked first, so an id found in both tables gives a normal rally.
    /// </summary>
    public static RallyInfoData Create(long dataId)
    {
        DB.RallyData rallyData = DBManager.inst.DB_Rally.Get(dataId);

        if (rallyData != null)
        {
            return CreateByRallyId(dataId);
        }

        DB.MarchData marchData = DBManager.inst.DB_March.Get(dataId);

        if (marchData != null)
        {
            return CreateByMarchId(dataId);
        }

        return null;
    }

    private static RallyInfoData CreateByMarchId(long marchId)
    {

        DB.MarchData marchData = DBManager.inst.DB_March.Get(marchId);

        // A march that is not an NPC march gives no rally info.
        if (null == marchData || !marchData.IsNpcMarch)
        {
            return null;
        }

        RallyInfoData rallyInfoData = new KnightRallyInfoData();
        rallyInfoData.DataID = marchId;
        return rallyInfoData;
    }

    public long RemainCount { get; set; }
    protected bool IsInit { get; set; }
    public bool TargetIsAllianceBuild { get; set; }
    public bool CanJoin { get; set; }
    public float ProgressValue { get; set; }
    protected bool IsPrepare { get; set; }
    public long DesTroopCount
    {
        get
        {
            return _desTroopCount;
        }
        set
        {
            _desTroopCount = value;
        }
    }
    public RallyDataSubType SubType
    {
        get
        {
            return _subType;
        }
        set
        {
            _subType = value;
        }
    }
    public long EmptySlot { get; set; }
    public RallyDataType Type
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;
        }
    }

    /// <summary>
    /// The base version completes at once; subclasses override it to load data first.
    /// </summary>
    protected virtual void Prepare()
    {
        IsInit = true;
    }

    /// <summary>
    /// Forces Prepare to run again on the next pass. Subclass loading flags stay set, so that
    /// loading is not repeated.
    /// </summary>
    public void Reset()
    {
        IsInit = false;
        Refresh();
    }

    public void Refresh()
    {
        if (!IsInit)
        {
            Prepare();
        }

        // Checked again because Prepare may have returned early while waiting for data.
        if (IsInit)
        {
            Process();

            if (OnInitCompleteHandler != null)
            {
                OnInitCompleteHandler();
                OnInitCompleteHandler = null;
            }
        }
    }

    public string ProgressContent { get; set; }

    protected virtual void Process()
    {

    }

    public bool IsCallBack { get; set; }

    public bool IsDefense { get; set; }
    public long DataID { get; set; }
    public long TargetID { get; set; }
    public long OwerID { get; set; }
    public bool IsMyRally
    {
        get
        {
            return this.OwerID == PlayerData.inst.uid;
        }
    }
    /// <summary>
    /// True if any listed march is an AC march; an empty list gives false.
    /// </summary>
    public bool IsAcRally
    {
        get
        {
            bool isAc = false;
            foreach (var item in marchList)
            {
                if (item.IsAcMarch)
                {
                    isAc = true;
                    break;
                }
            }

            return isAc;
        }
    }

    public List<DB.MarchData> MarchList
    {
        get
        {
            return marchList;
        }
        protected set
        {
            marchList = value;
        }
    }

    /// <summary>
    /// Uses Contains to skip a march that is already in the list.
    /// </summary>
    public void AddMarch(DB.MarchData march)
    {
        if (!marchList.Contains(march))
        {
            marchList.Add(march);
        }
    }

    public bool IsJoined { get; set; }
    public string LeaderName { get; set; }

    public string JoinNum { get; set; }
    public string TroopsInfo { get; set; }

    private MarchAllocDlg.MarchType _reinforceMarchType = MarchAllocDlg.MarchType.reinforce;
    virtual public MarchAllocDlg.MarchType ReinforceMarchType
    {
        get
        {
            return _reinforceMarchType;
        }
        protected set
        {
            _reinforceMarchType = value;
        }
    }

    /// <summary>
    /// Starts at Coordinate.zero, which NormalRallyInfoData treats as unset.
    /// </summary>
    public Coordinate _reinforceLocation = Coordinate.zero;
    public Coordinate ReinforceLocation
    {
        get
        {
            return _reinforceLocation;
        }
        protected set
        {
            _reinforceLocation = value;
        }
    }

    public long TargetCityID { get; set; }
}
