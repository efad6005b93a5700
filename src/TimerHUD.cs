/*
 * Shows a HUD list of timer rows for PvP jobs tracked by JobManager. InitTimerHud adds a row for
 * each existing job and subscribes to job creation and removal, alliance leave and the Oscillator
 * tick; Dispose removes those subscriptions and destroys every row. Rows live in a dictionary
 * keyed by job id and in a list that fixes display order, and the two are changed together.
 * UpdateUI shows at most two rows while collapsed, drives the expand, collapse and more controls,
 * then asks the table to reposition so the background can be resized. Each tick passes the server
 * timestamp to every row.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;
using I2.Loc;

public class TimerHUD : Hud
{
    [SerializeField]
    private GameObject m_ItemPrefab;

    [SerializeField]
    private GameObject m_TimerRoot;

    [SerializeField]
    private GameObject m_ButtonRoot;

    [SerializeField]
    private UISprite m_Background;

    [SerializeField]
    private UIButton m_ExpandButton;

    [SerializeField]
    private UIButton m_CollapseButton;

    [SerializeField]
    private UILabel m_MoreLabel;

    [SerializeField]
    private UITable m_Table;

    /// <summary>
    /// Lookup and duplicate check by job id; holds the same renderers as m_TimerList.
    /// </summary>
    private Dictionary<long, TimerRenderer> m_TimerDict = new Dictionary<long, TimerRenderer>();

    private List<TimerRenderer> m_TimerList = new List<TimerRenderer>();

    /// <summary>
    /// Static, so the expand choice outlives this HUD instance.
    /// </summary>
    private static bool m_Collapsed = true;

    /// <summary>
    /// Filled in Start with a format whose {0} receives the hidden row count; before Start it is
    /// empty, and so is the label.
    /// </summary>
    private string MORE_FORMAT = string.Empty;

    private static readonly System.Type[] EMPTY_PARAMS = new System.Type[0];

    private static readonly object[] EMPTY_ARGS = new object[0];

    public bool Display
    {
        get
        {
            return gameObject.activeSelf;
        }
        set
        {
            gameObject.SetActive(value);
        }
    }

    void Start()
    {
        MORE_FORMAT = ScriptLocalization.Get("march_tab_view_more", true);
        UpdateUI();
    }

    void OnJobCreated(long jobId)
    {
        AddTimer(jobId);
    }

    void OnJobRemove(long jobId)
    {
        RemoveTimer(jobId);
    }

    void OnLeave()
    {
        // Ids are collected first because RemoveTimer shrinks m_TimerList, which would break the
        // index loop.
        List<long> removeList = new List<long>();
        int len = m_TimerList.Count;
        for (int i = 0; i < len; i++)
        {
            TimerRenderer renderer = m_TimerList[i];
            if (CanRemove(renderer.Job))
            {
                removeList.Add(renderer.Job.GetJobID());
            }
        }

        len = removeList.Count;
        for (int i = 0; i < len; i++)
        {
            RemoveTimer(removeList[i]);
        }
    }

    /// <summary>
    /// Jobs that CanDisplay rejects get no row.
    /// </summary>
    public void InitTimerHud()
    {
        Dictionary<long, JobHandle> joblist = JobManager.Instance.GetJobDict();
        var enumerator = joblist.GetEnumerator();
        while(enumerator.MoveNext())
        {
            AddTimer(enumerator.Current.Key);
        }
        Oscillator.Instance.updateEvent += OnUpdate;
        JobManager.Instance.OnJobCreated += OnJobCreated;
        JobManager.Instance.OnJobRemove += OnJobRemove;
        AllianceManager.Instance.onLeave += OnLeave;
    }

    public void Dispose()
    {
        // Only the Oscillator is checked for availability before unsubscribing.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.updateEvent -= OnUpdate;
        }

        JobManager.Instance.OnJobCreated -= OnJobCreated;
        JobManager.Instance.OnJobRemove -= OnJobRemove;
        AllianceManager.Instance.onLeave -= OnLeave;

        foreach (var timer in m_TimerList)
        {
            timer.gameObject.SetActive(false);
            // Unity's Object.Destroy is deferred, so the row is hidden and unparented first to
            // keep it out of the table's next layout.
            timer.transform.parent = null;
            Object.Destroy(timer.gameObject);
        }
        m_TimerDict.Clear();
        m_TimerList.Clear();
    }

    public void AddTimer(long jobId)
    {
        // Duplicate job ids are ignored, and new rows are appended to the end of the list.
        if (m_TimerDict.ContainsKey(jobId))
            return;

        JobHandle job = JobManager.Instance.GetJob(jobId);
        if (CanDisplay(job))
        {
            GameObject go = UnityEngine.Object.Instantiate(m_ItemPrefab);
            go.SetActive(true);
            go.transform.parent = m_Table.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            TimerRenderer timerRenderer = go.GetComponent<TimerRenderer>();
            timerRenderer.SetData(job);
            m_TimerDict.Add(jobId, timerRenderer);
            m_TimerList.Add(timerRenderer);
            UpdateUI();
        }
    }

    public void RemoveTimer(long jobId)
    {
        TimerRenderer renderer;
        if (m_TimerDict.TryGetValue(jobId, out renderer))
        {
            m_TimerList.Remove(renderer);
            m_TimerDict.Remove(jobId);

            renderer.gameObject.SetActive(false);
            renderer.transform.parent = null;
            Object.Destroy(renderer.gameObject);
            UpdateUI();
        }
    }


    /// <summary>
    /// For example, five rows while collapsed show rows 0 and 1, hide rows 2 to 4 and set the label
    /// with 3. With two or fewer rows all are shown and the buttons are hidden, and the stored
    /// m_Collapsed is left unchanged.
    /// </summary>
    void UpdateUI()
    {
        int total = m_TimerList.Count;
        m_TimerRoot.SetActive(total != 0);
        bool collapsed = m_Collapsed;
        if(total > 2)
        {
            m_ButtonRoot.SetActive(true);
            m_MoreLabel.text = string.Format(MORE_FORMAT, total - 2);
        }
        else
        {
            m_ButtonRoot.SetActive(false);
            collapsed = true;
        }

        for (int i = 0; i < total; ++i)
        {
            m_TimerList[i].gameObject.SetActive(true);
        }

        if (collapsed)
        {
            for (int i = 2; i < total; ++i)
            {
                m_TimerList[i].gameObject.SetActive(false);
            }
        }

        // The buttons follow the stored state, not the local collapsed override.
        m_ExpandButton.gameObject.SetActive(m_Collapsed);
        m_CollapseButton.gameObject.SetActive(!m_Collapsed);

        Reposition();
    }

    void Reposition()
    {
        // The NGUI table repositions on its next update and then calls OnReposition.
        m_Table.onReposition = OnReposition;
        m_Table.repositionNow = true;
    }

    void OnReposition()
    {
        // The background is sized to the bounds of the table's laid-out contents.
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(m_Table.transform);
        m_Background.width = (int)(b.size.x);
        m_Background.height = (int)(b.size.y);
        m_Background.ResizeCollider();

        bool value = m_ButtonRoot.activeSelf;
        // The button root is toggled off and on to restore its state, which reruns its enable
        // handlers.
        m_ButtonRoot.SetActive(false);
        m_ButtonRoot.SetActive(value);
    }

    public void OnExpand()
    {
        m_Collapsed = false;
        UpdateUI();
    }

    public void OnCollapse()
    {
        m_Collapsed = true;
        UpdateUI();
    }

    void OnUpdate(double dt)
    {
        int len = m_TimerList.Count;
        for (int i = 0; i < len; i++)
        {
            TimerRenderer renderer = m_TimerList[i];
            renderer.OnUpdate(NetServerTime.inst.ServerTimestamp);
        }
    }

    /// <summary>
    /// Wait-rally jobs are shown only if they have a rally id and no existing row shares that rally
    /// id, whatever that row's job type.
    /// </summary>
    bool CanDisplay(JobHandle job)
    {
        if (job)
        {
            switch (job.GetJobEvent())
            {
                case JobEvent.JOB_PVP_MARCHING:
                case JobEvent.JOB_PVP_RETURNING:
                case JobEvent.JOB_PVP_GATHERING:
                case JobEvent.JOB_PVP_ENCAMPING:
                case JobEvent.JOB_PVP_HODING_WONDER:
                case JobEvent.JOB_PVP_REINFORCING:
                case JobEvent.JOB_PVP_DEFENDING_FORTRESS:
                case JobEvent.JOB_PVP_DEMOLISHING_FORTRESS:
                case JobEvent.JOB_PVP_BUILDING:
                case JobEvent.JOB_PVP_DIGGING:
                case JobEvent.JOB_PVP_HODING_AC_BUILDING:
                    return true;
                case JobEvent.JOB_PVP_WAIT_RALLY:
                    return job.RallyID != -1 && !ContainsRally(job.RallyID);
            }
        }
        return false;
    }

    /// <summary>
    /// Only wait-rally rows are removed when the player leaves the alliance.
    /// </summary>
    static bool CanRemove(JobHandle job)
    {
        if (job)
        {
            switch (job.GetJobEvent())
            {
                case JobEvent.JOB_PVP_WAIT_RALLY:
                    return true;
            }
        }
        return false;
    }

    bool ContainsRally(long rallyId)
    {
        for (int i = 0; i < m_TimerList.Count; i++)
        {
            if (m_TimerList[i].Job.RallyID == rallyId)
            {
                return true;
            }
        }
        return false;
    }
}
