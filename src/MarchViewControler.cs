using System;
using System.Collections.Generic;
using UnityEngine;
using DB;

/// <summary>
/// The view of one march on the world map: its troop model (ArmyView), its route line and the
/// legs it still has to show (moving out, fighting, coming back, done), built from the march's
/// data and replaced when the server changes the march. Each leg is a MarchBaseState that moves
/// the view by server time; Update drives the current one.
/// </summary>
public class MarchViewControler : MonoBehaviour
{
    /// <summary>
    /// What one leg of the march shows: the march, the route in world positions and its times in
    /// server seconds.
    /// </summary>
    public class Data
    {
        public MarchData marchData;
        public long marchId;
        public MarchData.MarchType marchType = MarchData.MarchType.none;
        public MarchData.MarchState marchState = MarchData.MarchState.invalid;
        public Coordinate startLocation;
        public Coordinate targetLocation;
        public Vector3 startPosition;
        public Vector3 endPosition;
        /// <summary>
        /// Where the troops stop: short of a city, on the tile otherwise.
        /// </summary>
        public Vector3 moveTargetPosition;
        public double startTime;
        public double endTime;
        public DB.TroopsInfo troops;
        public float troopLength = 1f;
        public bool isFortressAttack;
        public bool isCanAttackFortress;

        /// <summary>
        /// Direction of travel.
        /// </summary>
        public Vector3 dirV3
        {
            get
            {
                Vector3 dir = endPosition - startPosition;
                return dir.sqrMagnitude > 0f ? dir.normalized : Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Distance in world units the troops stop short of a city they march on.
    /// </summary>
    public const float CITY_RADIUS = 1.2f;

    public Transform _circleBtnParent;
    public BoxCollider clickCollider;

    public MarchData marchData;
    public March.March owner;
    /// <summary>
    /// The player's own march inside the rally this march leads, if any.
    /// </summary>
    public long rallyJoinMarchId;

    MarchView m_View;
    GameObject m_Path;
    readonly List<MarchBaseState> m_States = new List<MarchBaseState>();
    int m_Index = -1;
    MarchData.MarchState m_ShownState = MarchData.MarchState.invalid;

    public MarchBaseState CurrentState
    {
        get { return m_Index >= 0 && m_Index < m_States.Count ? m_States[m_Index] : null; }
    }

    public MarchView View
    {
        get { return m_View; }
    }

    /// <summary>
    /// Turns a travel direction into the animator's 8-way direction: each axis -1, 0 or 1 (0
    /// when the move along it is small against the other).
    /// </summary>
    public static Vector2 CalcVector3(Vector3 dir)
    {
        Vector2 d = new Vector2(dir.x, dir.y);
        if (d.sqrMagnitude <= 0f)
        {
            return Vector2.zero;
        }
        d.Normalize();
        // tan(22.5 degrees): below it the smaller axis does not count.
        const float threshold = 0.3827f;
        float x = Mathf.Abs(d.x) >= threshold ? Mathf.Sign(d.x) : 0f;
        float y = Mathf.Abs(d.y) >= threshold ? Mathf.Sign(d.y) : 0f;
        return new Vector2(x, y);
    }

    /// <summary>
    /// Starts showing the march: the legs from its current state on.
    /// </summary>
    public void Setup(MarchData data, March.March marchOwner)
    {
        owner = marchOwner;
        marchData = data;
        rallyJoinMarchId = FindRallyJoinMarch(data);
        BuildStates(true);
    }

    /// <summary>
    /// The server changed the march: legs for its new state replace what is left, unless the
    /// current legs already lead there.
    /// </summary>
    public void UpdateData(MarchData data)
    {
        marchData = data;
        if (data == null)
        {
            return;
        }
        rallyJoinMarchId = FindRallyJoinMarch(data);
        if (data.state == m_ShownState)
        {
            return;
        }
        if (data.state == MarchData.MarchState.returning && HasNextStateOf<MarchReturningState>())
        {
            m_ShownState = data.state;
            return;
        }
        if (data.state == MarchData.MarchState.done && HasNextStateOf<MarchDoneState>())
        {
            m_ShownState = data.state;
            return;
        }
        BuildStates(false);
    }

    void Update()
    {
        MarchBaseState state = CurrentState;
        if (state != null)
        {
            state.OnProcess();
        }
    }

    #region called by the states

    /// <summary>
    /// Makes sure the troop model exists and fits the leg; callback runs once it is ready. Returns
    /// the column length.
    /// </summary>
    public float SetUpMarchView(Data data, Action callback)
    {
        if (m_View == null)
        {
            GameObject model = new GameObject("army");
            model.transform.SetParent(transform, false);
            m_View = model.AddComponent<ArmyView>();
        }
        float length = 1f;
        MarchView view = m_View;
        view.Init(() =>
        {
            length = view.Setup(data, true, callback);
        });
        if (!view.isInited)
        {
            return length;
        }
        return Mathf.Max(length, 1f);
    }

    public void ShowAt(Vector3 position)
    {
        transform.position = position;
        if (m_View != null && m_View.isInited)
        {
            m_View.Show();
        }
    }

    public void Rotate(Vector3 dir)
    {
        if (m_View != null && m_View.isInited)
        {
            m_View.Rotate(dir);
        }
    }

    public void MoveAction()
    {
        if (m_View != null && m_View.isInited)
        {
            m_View.Move();
        }
    }

    public void AttackAction()
    {
        Data data = CurrentState != null ? CurrentState.StateData : null;
        if (m_View != null && m_View.isInited && data != null)
        {
            Vector3 delta = data.endPosition - transform.position;
            m_View.Action(0, delta, CITY_RADIUS);
        }
    }

    public void ShowClickCollider()
    {
        if (clickCollider != null)
        {
            clickCollider.enabled = true;
        }
    }

    public void HideClickCollider()
    {
        if (clickCollider != null)
        {
            clickCollider.enabled = false;
        }
    }

    /// <summary>
    /// The route line of the current leg, coloured by whose march it is.
    /// </summary>
    public void CreatePath()
    {
        DestoryPath();
        Data data = CurrentState != null ? CurrentState.StateData : null;
        if (data == null || marchData == null)
        {
            return;
        }
        string path;
        switch (PlayerData.GetFaction(marchData.ownerUid, marchData.ownerAllianceId))
        {
            case Faction.Self:
                path = "Prefab/Kingdom/MarchPathPlayer";
                break;
            case Faction.Ally:
                path = "Prefab/Kingdom/MarchPathAlly";
                break;
            default:
                path = SettingManager.Instance.IsDaltonOff ? "Prefab/Kingdom/MarchPathEnemy" : "Prefab/Kingdom/PathEnemyDalton";
                break;
        }
        m_Path = MapUtils.Instantiate(path);
        if (m_Path == null)
        {
            return;
        }
        MarchPathScroll scroll = m_Path.GetComponent<MarchPathScroll>();
        if (scroll == null)
        {
            scroll = m_Path.AddComponent<MarchPathScroll>();
        }
        scroll.SetPath(data.startPosition, data.endPosition, transform);
    }

    public void DestoryPath()
    {
        if (m_Path != null)
        {
            Destroy(m_Path);
            m_Path = null;
        }
    }

    public bool HasNextState()
    {
        return m_Index + 1 < m_States.Count;
    }

    public void NextState()
    {
        if (!HasNextState())
        {
            return;
        }
        EnterState(m_Index + 1);
    }

    /// <summary>
    /// The march is over: the server says so or it is gone from the table.
    /// </summary>
    public bool HasFinishStateData()
    {
        if (marchData == null)
        {
            return true;
        }
        MarchData current = DBManager.inst.DB_March.Get(marchData.marchId);
        return current == null || current.state == MarchData.MarchState.done;
    }

    public void SetFinishState()
    {
        if (CurrentState is MarchDoneState)
        {
            return;
        }
        m_States.RemoveRange(m_Index + 1, m_States.Count - m_Index - 1);
        m_States.Add(CreateState(new MarchDoneState(), MakeData(MarchData.MarchState.done)));
        EnterState(m_States.Count - 1);
    }

    /// <summary>
    /// The troops are on the way home; a return leg is queued if none is.
    /// </summary>
    public bool HasReturingStateData()
    {
        if (marchData == null || marchData.state != MarchData.MarchState.returning)
        {
            return false;
        }
        if (!HasNextStateOf<MarchReturningState>())
        {
            m_States.RemoveRange(m_Index + 1, m_States.Count - m_Index - 1);
            m_States.Add(CreateState(new MarchReturningState(), MakeData(MarchData.MarchState.returning)));
            m_States.Add(CreateState(new MarchDoneState(), MakeData(MarchData.MarchState.done)));
        }
        return true;
    }

    public bool RallyIsDone()
    {
        if (marchData == null || marchData.rallyId <= 0)
        {
            return true;
        }
        return GameEngine.Instance.marchSystem.IsRallyDone(marchData.rallyId);
    }

    /// <summary>
    /// The march was called back: its legs restart from the return.
    /// </summary>
    public void RecallHandler()
    {
        BuildStates(false);
    }
    #endregion

    /// <summary>
    /// Hides and drops the view; the states are exited and disposed.
    /// </summary>
    public void Clear()
    {
        MarchBaseState state = CurrentState;
        if (state != null)
        {
            state.OnExit();
        }
        for (int i = 0; i < m_States.Count; i++)
        {
            m_States[i].Dispose();
        }
        m_States.Clear();
        m_Index = -1;
        DestoryPath();
        if (m_View != null)
        {
            m_View.Dispose();
            Destroy(m_View.gameObject);
            m_View = null;
        }
        marchData = null;
        owner = null;
        rallyJoinMarchId = 0;
        m_ShownState = MarchData.MarchState.invalid;
    }

    void OnDestroy()
    {
        DestoryPath();
    }

    void BuildStates(bool initial)
    {
        MarchBaseState old = CurrentState;
        if (old != null)
        {
            old.OnExit();
        }
        for (int i = 0; i < m_States.Count; i++)
        {
            m_States[i].Dispose();
        }
        m_States.Clear();
        m_Index = -1;
        if (marchData == null)
        {
            return;
        }
        m_ShownState = marchData.state;
        switch (marchData.state)
        {
            case MarchData.MarchState.marching:
            case MarchData.MarchState.rallying:
                m_States.Add(CreateState(new MarchMoveState(), MakeData(MarchData.MarchState.marching)));
                m_States.Add(CreateState(new MarchActionState(), MakeData(MarchData.MarchState.attacking)));
                break;
            case MarchData.MarchState.returning:
            case MarchData.MarchState.retreat:
            case MarchData.MarchState.ON_RETREAT_MARCH:
                m_States.Add(CreateState(new MarchReturningState(), MakeData(MarchData.MarchState.returning)));
                m_States.Add(CreateState(new MarchDoneState(), MakeData(MarchData.MarchState.done)));
                break;
            case MarchData.MarchState.done:
            case MarchData.MarchState.invalid:
                m_States.Add(CreateState(new MarchDoneState(), MakeData(MarchData.MarchState.done)));
                break;
            default:
                // Fighting, gathering, camping, reinforcing and waiting all stand at the target.
                m_States.Add(CreateState(new MarchActionState(), MakeData(marchData.state)));
                break;
        }
        m_States[0].IsInitState = initial;
        EnterState(0);
    }

    MarchBaseState CreateState(MarchBaseState state, Data data)
    {
        state.Controler = this;
        state.StateData = data;
        return state;
    }

    void EnterState(int index)
    {
        MarchBaseState old = CurrentState;
        if (old != null && m_Index != index)
        {
            old.OnExit();
        }
        m_Index = index;
        MarchBaseState state = CurrentState;
        if (state != null)
        {
            state.OnEnter();
            state.IsReady = true;
        }
    }

    bool HasNextStateOf<T>() where T : MarchBaseState
    {
        for (int i = m_Index + 1; i < m_States.Count; i++)
        {
            if (m_States[i] is T)
            {
                return true;
            }
        }
        return CurrentState is T;
    }

    /// <summary>
    /// The leg's route: out from the start to the target, or home from the target to the owner's
    /// city; standing legs stay on the target.
    /// </summary>
    Data MakeData(MarchData.MarchState state)
    {
        Data data = new Data();
        data.marchData = marchData;
        data.marchId = marchData.marchId;
        data.marchType = marchData.type;
        data.marchState = state;
        data.troops = marchData.troopsInfo;
        data.startTime = marchData.startTime;
        data.endTime = marchData.endTime;
        data.isFortressAttack = marchData.type == MarchData.MarchType.fortress_attack;
        data.isCanAttackFortress = data.isFortressAttack && marchData.targetAllianceId != 0;

        DynamicMapData mapData = marchData.MapData;
        Coordinate from;
        Coordinate to;
        Coordinate home = IsSet(marchData.ownerLocation) ? marchData.ownerLocation : marchData.startLocation;
        Coordinate target = IsSet(marchData.targetLocation) ? marchData.targetLocation : marchData.endLocation;
        if (state == MarchData.MarchState.returning)
        {
            from = IsSet(marchData.startLocation) && !marchData.startLocation.Equals(home) ? marchData.startLocation : target;
            to = IsSet(marchData.endLocation) ? marchData.endLocation : home;
        }
        else if (state == MarchData.MarchState.marching)
        {
            from = marchData.startLocation;
            to = target;
        }
        else
        {
            from = target;
            to = target;
        }
        data.startLocation = from;
        data.targetLocation = to;
        data.startPosition = mapData.ConvertTileKXYToWorldPosition(from);
        data.endPosition = mapData.ConvertTileKXYToWorldPosition(to);
        data.moveTargetPosition = data.endPosition;
        bool toCity = state == MarchData.MarchState.returning || marchData.type == MarchData.MarchType.city_attack
            || marchData.type == MarchData.MarchType.reinforce || marchData.type == MarchData.MarchType.trade;
        if (toCity && state != MarchData.MarchState.attacking)
        {
            Vector3 dir = data.endPosition - data.startPosition;
            if (dir.magnitude > CITY_RADIUS)
            {
                data.moveTargetPosition = data.endPosition - dir.normalized * CITY_RADIUS;
            }
        }
        return data;
    }

    static bool IsSet(Coordinate location)
    {
        return !location.Equals(Coordinate.zero);
    }

    static long FindRallyJoinMarch(MarchData data)
    {
        if (data == null || data.rallyId <= 0)
        {
            return 0;
        }
        List<MarchData> mine = DBManager.inst.DB_March.GetMarchListByUserId(PlayerData.inst.uid, data.IsAcMarch);
        for (int i = 0; i < mine.Count; i++)
        {
            if (mine[i].rallyId == data.rallyId && mine[i].marchId != data.marchId)
            {
                return mine[i].marchId;
            }
        }
        return 0;
    }
}
