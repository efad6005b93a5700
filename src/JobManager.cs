/*
 * Owns every live job. It keeps them in a dictionary keyed by id, plus a per-`JobEvent` index of
 * the same handles, a history of ids ever created, and a pool of `Job` objects to reuse. The first
 * read of `Instance` builds the singleton and hooks `OnSecond` to the oscillator's second tick;
 * from then on each tick fires a finished job's callback once. Jobs arrive in two ways: from
 * `CreateClientJob` with client-generated ids, or from server lists passed to
 * `UpdateServerJobData` and `RemoveServerJobData`. Those server calls match records to client jobs
 * by an explicit client id or by a stored server id. Listeners learn of creation, update, removal
 * and errors through the events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class JobManager
{
    public const long InvalidID = 0;
    public const long FakeJobId = -1;

    //singleton instance
    private static JobManager m_Instance;
    public static JobManager Instance
    {
        get 
        {
            if (m_Instance == null)
            {
				m_Instance = new JobManager();
                Oscillator.Instance.secondEvent += m_Instance.OnSecond;
            }
            return m_Instance; 
        }
    }

    public event Action<long> OnJobUpdated;
	public event Action<long> OnJobCreated;
	public event Action<long> OnJobRemove;
    public event Action<long, JobError> OnJobError;

    /// <summary>
    /// Per-event index holding the same handles as `m_JobDictByID`; `InternalCreateJob` and
    /// `RemoveJob` keep the two in step, and an inner dictionary remains even after it empties.
    /// </summary>
    private Dictionary<JobEvent, Dictionary<long, JobHandle>> m_JobDictByClass = new Dictionary<JobEvent, Dictionary<long, JobHandle>>();
    /// <summary>
    /// Keyed by the client id for client jobs and by the server job id for jobs created from server
    /// data.
    /// </summary>
    private Dictionary<long, JobHandle> m_JobDictByID = new Dictionary<long, JobHandle>(32);
    
    /// <summary>
    /// Scratch list refilled on each tick so the loop does not walk the dictionary directly.
    /// </summary>
    private BetterList<JobHandle> m_JobLoop = new BetterList<JobHandle>();
    private ObjectPool<Job> m_JobPool = new ObjectPool<Job>();

    /// <summary>
    /// Records every id ever created; `RemoveJob` does not prune it and only `Dispose` clears it,
    /// which lets `RemoveServerJobData` tell an already-removed job from one never seen.
    /// </summary>
    private Dictionary<long, long> m_JobHistoryDict = new Dictionary<long, long>();

    private JobManager()
    {
        
    }

    /// <summary>
    /// Snapshots all handles into `m_JobLoop` first, so an `OnFinished` callback can remove or
    /// create jobs without disturbing the dictionary being enumerated. A finished job fires its
    /// callback once and has it cleared so later ticks skip it, but the job stays registered until
    /// removed. A handle removed earlier in the same tick reads as finished with no callback and
    /// does nothing.
    /// </summary>
    private void OnSecond(int timestamp)
    {
        m_JobLoop.Clear();

        var jobEnumerator = m_JobDictByID.GetEnumerator();
        while (jobEnumerator.MoveNext())
        {
            JobHandle job = jobEnumerator.Current.Value;
            m_JobLoop.Add(job);
        }

        var jobCount = m_JobLoop.size;
        for (int i = 0; i < jobCount; ++i)
        {
            JobHandle job = m_JobLoop[i];

            if (!job.IsFinished())
            {
                job.Update(timestamp);
            }
            else
            {
                if (job.OnFinished != null)
                {
                    job.OnFinished();
                    job.OnFinished = null;
                }
            }
        }
    }

    /// <summary>
    /// Expects an `ArrayList` of `Hashtable` records; other shapes are ignored, and any missing or
    /// unparseable numeric field stays 0.
    /// </summary>
    public void UpdateServerJobData(System.Object data, long updateTime)
    {
        ArrayList arr = data as ArrayList;
        if (arr != null)
        {
            int count = arr.Count;
            for (int i = 0; i < count; ++i)
            {
                Hashtable item = arr[i] as Hashtable;
                if (item != null)
                {
                    long uid = 0;
                    long serverJobID = 0;
                    long clientJobID = 0;
                    int startTime = 0;
                    int endTime = 0;
                    int eventType = 0;

                    if (item.ContainsKey("job_id"))
                    {
                        long.TryParse(item["job_id"].ToString(), out serverJobID);
                    }

                    if (item.ContainsKey("uid"))
                    {
                        long.TryParse(item["uid"].ToString(), out uid);
                    }

                    if (item.ContainsKey("c_job_id"))
                    {
                        long.TryParse(item["c_job_id"].ToString(), out clientJobID);
                    }

                    if (item.Contains("time_start"))
                    {
                        int.TryParse(item["time_start"].ToString(), out startTime);
                    }

                    if (item.Contains("time_end"))
                    {
                        int.TryParse(item["time_end"].ToString(), out endTime);
                    }

                    if (item.ContainsKey("event_type"))
                    {
                        int.TryParse(item["event_type"].ToString(), out eventType);
                    }

                    // The `Hashtable` indexer gives null for a missing key, and a null trace
                    // leaves the existing payload in place.
                    var data2 = item["trace"];

                    // Matching order: first the explicit "c_job_id" from the server, otherwise a
                    // live job whose stored `ServerJobID` equals this "job_id".
                    if (clientJobID != 0 || GetClientJobIDByServerJobID(serverJobID, out clientJobID))
                    {
                        // A matched client job gets the server id stamped on it and its times
                        // reset with non-positive values kept; if the client id is no longer held,
                        // the record changes nothing.
                        JobHandle job = JobManager.Instance.GetJob(clientJobID);
                        if (job != null)
                        {
                            job.ServerJobID = serverJobID;
                            job.Reset(startTime, endTime);
                            if (data2 != null)
                            {
                                job.Data = data2;
                            }
                        }
                    }
                    else
                    {
                        // Without a client match, the job is keyed by its server id and either
                        // updated in place or created. A created job has `eventType` cast to
                        // `JobEvent`, the record's `uid`, no callback, and `ByClient` left false.
                        JobHandle job = GetJob(serverJobID);

                        if (job != null)
                        {
                            job.Reset(startTime, endTime);

                            if (data2 != null)
                            {
                                job.Data = data2;
                            }
                        }
                        else
                        {
                            job = InternalCreateJob((JobEvent)eventType, uid, serverJobID, startTime, endTime, data2, null);
                        }
                    }

                    // Fires with the server id for every `Hashtable` record, whether it was
                    // matched, updated or newly created.
                    if (OnJobUpdated != null)
                    {
                        OnJobUpdated(serverJobID);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tries a job keyed by the server id, then a client job carrying that server id.
    /// `RemoveNonExistJob` is reported only when neither exists, the id is not in the history, and
    /// the record's uid is the current player's.
    /// </summary>
    public void RemoveServerJobData(System.Object data)
    {
        ArrayList arr = data as ArrayList;
        if (arr != null)
        {
            int count = arr.Count;
            for (int i = 0; i < count; ++i)
            {
                Hashtable item = arr[i] as Hashtable;
                if (item != null)
                {
                    long serverJobID = 0;
                    long jobId = 0;
                    long uid = 0;
                    // Only values stored as strings are parsed; any other value leaves the id at 0
                    // and the record is skipped.
                    long.TryParse(item["job_id"] as string, out serverJobID);
                    long.TryParse(item["uid"] as string, out uid);
                    if (serverJobID != 0)
                    {
                        if (m_JobDictByID.ContainsKey(serverJobID))
                        {
                            RemoveJob(serverJobID);
                        }
                        else if (GetClientJobIDByServerJobID(serverJobID, out jobId))
                        {
                            RemoveJob(jobId);
                        }
                        else if (!m_JobHistoryDict.ContainsKey(serverJobID) && uid == PlayerData.inst.uid)
                        {
                            FireError(serverJobID, JobError.RemoveNonExistJob);
                        }
                    }
                }
            }
        }
    }

    void FireError(long serverJobId, JobError error)
    {
        if (OnJobError != null)
        {
            OnJobError(serverJobId, error);
        }
    }

    /// <summary>
    /// Draws ids from `ClientIdCreater` until one is free in `m_JobDictByID`. `ByClient` is set
    /// only after `InternalCreateJob` returns, so `OnJobCreated` listeners still see it as false.
    /// </summary>
    public long CreateClientJob(JobEvent evt, long startTime, long endTime, System.Object data, Action finish)
    {        
        long jobId = 0;

        do
        {
            jobId = ClientIdCreater.CreateLongId(ClientIdCreater.IdType.EVENT);
        }
        while (m_JobDictByID.ContainsKey(jobId));

        JobHandle handle = InternalCreateJob(evt, PlayerData.inst.uid, jobId, startTime, endTime, data, finish);
        handle.weakPtr.ByClient = true;

        return jobId;
    }

    public long CreateClientJob(JobEvent evt, int duration, object data, Action finish)
    {
        int currentTimestamp = NetServerTime.inst.ServerTimestamp;
        // With the server clock at 1000 and a duration of 60, the job runs from 1000 to 1060.
        return CreateClientJob(evt, currentTimestamp, currentTimestamp + duration, data, finish);
    }

    /// <summary>
    /// `Dictionary.Add` throws on a duplicate id; callers avoid this through `CreateClientJob`'s
    /// free-id loop, and `UpdateServerJobData` calls this only after `GetJob` returns null. The job
    /// is registered in both indexes before `OnJobCreated` fires, so listeners can already look it
    /// up.
    /// </summary>
    private JobHandle InternalCreateJob(JobEvent evt, long userId, long jobId, long startTime, long endTime, object data, Action finish)
    {
        Job job = m_JobPool.Allocate();
        job.uid = userId;
        job.Reset(evt, startTime, endTime, finish, jobId);

        JobHandle handle = new JobHandle();
        handle.weakPtr = job;
        // Set through the handle after `weakPtr` is assigned; before that, the handle's setter
        // would drop the value.
        handle.Data = data;
        m_JobDictByID.Add(jobId, handle);

        AddToClassDict(jobId, handle);
        
        if (OnJobCreated != null)
        {
            OnJobCreated(jobId);
        }

        if (!m_JobHistoryDict.ContainsKey(jobId))
        {
            m_JobHistoryDict.Add(jobId, jobId);
        }

        return handle;
    }

    /// <summary>
    /// Creates the inner dictionary on the first job of an event and ignores an id already present.
    /// </summary>
    void AddToClassDict(long jobId, JobHandle jobHandle)
    {
        Dictionary<long, JobHandle> eventDict = null;
        m_JobDictByClass.TryGetValue(jobHandle.GetJobEvent(), out eventDict);

        if (eventDict == null)
        {
            eventDict = new Dictionary<long, JobHandle>();
            m_JobDictByClass.Add(jobHandle.GetJobEvent(), eventDict);
        }

        if (!eventDict.ContainsKey(jobId))
        {
            eventDict.Add(jobId, jobHandle);
        }
    }

    void RemoveFromClassDict(JobEvent jobEvent, long jobId)
    {
        Dictionary<long, JobHandle> eventDict = null;

        if (m_JobDictByClass.TryGetValue(jobEvent, out eventDict))
        {
            eventDict.Remove(jobId);
        }
    }

    /// <summary>
    /// Linear scan returning the first match in dictionary order, or null.
    /// </summary>
    public JobHandle GetJobWithUidAndType(long uid, JobEvent jobEvent)
    {
        var it = this.m_JobDictByID.GetEnumerator();
        while (it.MoveNext())
        {
            JobHandle job = it.Current.Value;
            if (job.GetJobEvent() == jobEvent && job.UID == uid)
            {
                return it.Current.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// Linear scan over live jobs; it reports the dictionary key of the first handle whose stored
    /// server id matches.
    /// </summary>
    bool GetClientJobIDByServerJobID(long serverJobId, out long clientJobId)
    {
        var it = m_JobDictByID.GetEnumerator();
        while (it.MoveNext())
        {
            if (it.Current.Value.ServerJobID == serverJobId)
            {
                clientJobId = it.Current.Key;
                return true;
            }
        }

        clientJobId = 0;
        return false;
    }

    /// <summary>
    /// `OnJobRemove` fires before disposal, so listeners can still read the job. The job is then
    /// cleared, dropped from both indexes, returned to the pool, and its handle nulled, so every
    /// outstanding copy of the handle falls back to defaults. Unknown ids are ignored.
    /// </summary>
    public void RemoveJob(long jobId)
    {
        if (m_JobDictByID.ContainsKey(jobId))
        {
            if (OnJobRemove != null)
            {
                OnJobRemove(jobId);
            }

            JobHandle job = m_JobDictByID[jobId];
            job.weakPtr.Dispose();
            m_JobDictByID.Remove(jobId);
            RemoveFromClassDict(job.GetJobEvent(), jobId);
            m_JobPool.Release(job.weakPtr);
            job.weakPtr = null;
        }
    }

    /// <summary>
    /// On restart, before the Oscillator drops its listeners (this one's tick too): the next use of
    /// Instance makes a new manager, which subscribes anew.
    /// </summary>
    public void Dispose()
    {
        OnJobCreated = null;
        OnJobRemove = null;
        m_JobDictByClass.Clear();
        m_JobDictByID.Clear();
        m_JobPool.Clear();
        m_JobLoop.Clear();
        m_JobHistoryDict.Clear();
        m_Instance = null;
    }

    // Get job
    public JobHandle GetJob(long jobId)
    {
        JobHandle job = null;
        m_JobDictByID.TryGetValue(jobId, out job);
        return job;
    }

    /// <summary>
    /// True if any job not created by the client has reached its end time.
    /// </summary>
    public bool HasServerFinishedJob
    {
        get
        {
            var it = m_JobDictByID.GetEnumerator();
            while (it.MoveNext())
            {
                if (!it.Current.Value.IsClientJob)
                {
                    if (it.Current.Value.IsFinished())
                        return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Null when no job of this event was ever created or the id is not in its index.
    /// </summary>
    public JobHandle GetJob(JobEvent jobEvent, long jobId)
    {
        Dictionary<long, JobHandle> eventDict = GetJobDictByClass(jobEvent);
        if (eventDict != null)
        {
            JobHandle job = null;
            eventDict.TryGetValue(jobId, out job);
            return job;
        }

        return null;
    }

    public JobHandle GetUnfinishedJob(long jobId)
    {
        JobHandle job = GetJob(jobId);
        if (job != null && !job.IsFinished())
        {
            return job;
        }

        return null;
    }

    // all jobs
    public Dictionary<long, JobHandle> GetJobDict()
    {
        // Hands back the live dictionary itself, so changes made by the caller alter the manager's
        // state.
        return m_JobDictByID;
    }

	public Dictionary<long, JobHandle> GetJobDictByClass(JobEvent jobEvent)
	{
		Dictionary<long, JobHandle> eventDict = null;
		m_JobDictByClass.TryGetValue(jobEvent, out eventDict);

		return eventDict;
	}

    /// <summary>
    /// Returns the first unfinished job of this event owned by the current player, or null.
    /// </summary>
    public JobHandle GetSingleJobByClass(JobEvent jobEvent)
    {
        Dictionary<long, JobHandle> eventDict = GetJobDictByClass(jobEvent);

        if (eventDict != null)
        {
            var it = eventDict.GetEnumerator();
            while (it.MoveNext())
            {
                JobHandle job = it.Current.Value;
                if (!job.IsFinished() && PlayerData.inst.uid == job.weakPtr.uid)
                    return job;
            }
        }

        return null;        
    }

    /// <summary>
    /// Returns the first entry for this event regardless of owner or finished state; null when none
    /// was ever created or the index is empty.
    /// </summary>
    public JobHandle GetAllUsersSingleJobByClass(JobEvent jobEvent)
    {
        Dictionary<long, JobHandle> eventDict = GetJobDictByClass(jobEvent);

        if (eventDict != null)
        {
            foreach ( JobHandle job in eventDict.Values ) {
                return job;
            }
        }

        return null;        
    }
}
