/*
 * Tracks two build queues: a normal one and an extra one tied to a one-more-build-queue job. Init
 * caches that job, initializes the HUD queue icons, subscribes to job creation and replays running
 * construction and deconstruction jobs onto the icons; later creations are routed the same way.
 * Capacity checks compare CityManager's per-queue building counts with a limit of 1 each, and the
 * extra queue's remaining time with a requested build time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuildQueueManager
{
    private static BuildQueueManager instance;
    private JobEvent jobEvent = JobEvent.JOB_ONE_MORE_BUILD_QUEUE;

    private JobHandle additonQueueHandle = null;

    private BuildQueueUI buildQueueUI = null;

    private const int MAX_NORMAL_FLUX_QUEUE = 1;
    private const int MAX_ADDITION_FLUX_QUEUE = 1;

    public static BuildQueueManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new BuildQueueManager();
            }
            return instance;
        }
    }

    public void Init()
    {
        additonQueueHandle = JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_ONE_MORE_BUILD_QUEUE);
        buildQueueUI = UI.UIManager.inst.publicHUD.buildQueueUI;
        buildQueueUI.Init();
        JobManager.Instance.OnJobCreated += OnJobCreate;
        JobManager.Instance.OnJobRemove += OnJobRemove;
        Dictionary<long, JobHandle> construcks = JobManager.Instance.GetJobDictByClass(JobEvent.JOB_BUILDING_CONSTRUCTION);
        Dictionary<long, JobHandle> deconstrucks = JobManager.Instance.GetJobDictByClass(JobEvent.JOB_BUILDING_DECONSTRUCTION);

        if (construcks != null)
        {
            foreach (var job in construcks)
            {
                StartJob(job.Value);
            }
        }
        if (deconstrucks != null)
        {
            foreach (var job in deconstrucks)
            {
                StartJob(job.Value);
            }
        }

    }

    public void Dispose()
    {
        JobManager.Instance.OnJobCreated -= OnJobCreate;
        JobManager.Instance.OnJobRemove -= OnJobRemove;
    }

    public int PossibleMaxQueue { get { return MAX_NORMAL_FLUX_QUEUE + MAX_ADDITION_FLUX_QUEUE; } }

    /// <summary>
    /// 添加建造页面用
    /// 建造队列完全满了
    /// </summary>
    public bool IsBuildQueueFull(double buildTime)
    {
        // Both queues must be full: with one building in the normal queue but an idle extra queue
        // holding 3600 seconds, a 1800 second build returns false.
        return IsNormalQueueFull() && IsAdditionQueueFull(buildTime);
    }

    public bool IsNormalQueueFull()
    {
        int normalqueueNum = CityManager.inst.GetBuildingsInNormalFlux();
        return (normalqueueNum >= MAX_NORMAL_FLUX_QUEUE);
    }

    public bool IsAdditionQueueFull(double buildTime)
    {
        int additionQueue = CityManager.inst.GetBuildingsInAdditionlFlux();
        // The extra queue counts as full when no queue job is known, when a building already uses
        // it, or when its remaining time is shorter than the build; 300 seconds left and a 600
        // second build gives true.
        return additonQueueHandle == null || additionQueue >= MAX_ADDITION_FLUX_QUEUE || (additonQueueHandle != null && additonQueueHandle.LeftTime() < buildTime);
    }

    public int AllowedBuildQueue(double buildTime = 0)
    {
        var normalNum = MAX_NORMAL_FLUX_QUEUE;
        // The extra slot counts only when the queue outlives the build: 300 seconds left gives 2
        // for buildTime 0 and 1 for buildTime 300.
        var addtionNum = additonQueueHandle != null && additonQueueHandle.LeftTime() > buildTime ? MAX_ADDITION_FLUX_QUEUE : 0;
        return normalNum + addtionNum;
    }

    public bool HasAdditionQueue()
    {
        return additonQueueHandle != null && !additonQueueHandle.IsFinished();
    }

    public void GuideJob()
    {

    }

    public void FinishJob()
    {

    }

    public void FocusJob()
    {

    }

    public void GetMoreQueueTime(BuildQueuePopup.Parameter param = null)
    {
        UI.UIManager.inst.OpenPopup("BuildQueue/BuilderRecruitPopup", param);
    }

    public long GetRemainQueueTime()
    {
        return additonQueueHandle != null ? additonQueueHandle.LeftTime() : 0;
    }

    void OnJobCreate(long jobId)
    {
        JobHandle jobHandle = JobManager.Instance.GetJob(jobId);
        if (jobHandle.GetJobEvent() == JobEvent.JOB_BUILDING_CONSTRUCTION ||
            jobHandle.GetJobEvent() == JobEvent.JOB_BUILDING_DECONSTRUCTION)
        {
            StartJob(jobHandle);
        }
        else if (jobHandle.GetJobEvent() == jobEvent)
        {
            additonQueueHandle = jobHandle;
        }
    }

    private void StartJob(JobHandle handle)
    {
        Hashtable data = (handle.Data as Hashtable);
        if (data != null)
        {
            // A queue value of free sends the job to the normal icon; any other value goes to the
            // addition icon.
            if (data["queue"].ToString() == "free")
            {
                buildQueueUI.StartNormalJob(handle);
            }
            else
            {
                buildQueueUI.StartAdditionJob(handle);
            }
        }
    }

    void OnJobRemove(long jobId)
    {

    }
}
