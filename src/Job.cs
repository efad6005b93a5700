/*
 * Represents one timed task: its event type, start and end times, a finish callback, a payload and
 * owner and id numbers. Remaining time is measured against the server clock in `NetServerTime`, so
 * a job counts as finished once that clock reaches its end time, whatever `Update` was last given.
 * `ByClient` and the server job id together sort a job into true, fake or real kinds. The payload
 * is read as a `Hashtable` to pull out the helped flag and the march and rally ids.
 */
using UnityEngine;
using System.Collections;

public class Job
{
    public System.Action OnFinished;
    private JobEvent m_Event;
    public System.Object Data;
    public bool ByClient = false;
    public long uid;

    private long m_StartTime;
    private long m_EndTime;
    private int m_CurrentTime;
    private long m_Id;
    private long m_ServerJobId;

    public long ServerJobID
    {
        get { return m_ServerJobId; }
        set { m_ServerJobId = value; }
    }

	/// <summary>
	/// True for any job the client did not create, whatever its server id.
	/// </summary>
	public bool IsTrueJob
	{
		get { return !ByClient; }
	}
	
	/// <summary>
	/// A client-created job that has not yet been matched to a server job id.
	/// </summary>
	public bool IsFakeJob
	{
		get { return ByClient && m_ServerJobId == 0; }
	}
	
	/// <summary>
	/// A client-created job that has since been given a server job id.
	/// </summary>
	public bool IsRealJob
	{
		get { return ByClient && m_ServerJobId != 0; }
	}

    public override string ToString()
    {
        return string.Format("[Job ID={0}] Event={1}, TimeLeft={2}", m_Id, m_Event.ToString(), LeftTime());
    }

    /// <summary>
    /// Full reset used on a freshly allocated pooled job; `uid`, `Data`, `ByClient` and the server
    /// id are not touched here and are set separately by the caller.
    /// </summary>
    public void Reset(JobEvent evt, long startTime, long endTime, System.Action callback, long id)
    {
        m_Event = evt;
        m_StartTime = startTime;
        m_EndTime = endTime;
        OnFinished = callback;
        m_Id = id;
    }

    /// <summary>
    /// A non-positive value keeps the current time, so `Reset(0, 500)` changes only the end time to
    /// 500; server fields that are missing parse to 0 and fall into this case.
    /// </summary>
    public void Reset(long startTime, long endTime)
    {
        m_StartTime = startTime > 0 ? startTime : m_StartTime;
        m_EndTime = endTime > 0 ? endTime : m_EndTime;
    }

    public void Reset(JobEvent evt, long startTime, long endTime)
    {
        m_Event = evt;
        m_StartTime = startTime;
        m_EndTime = endTime;
    }

    public void Update(int timestamp)
    {
        m_CurrentTime = timestamp;
    }

    public long GetId()
    {
        return m_Id;
    }

    public bool IsFinished()
    {
        // With end time 1000 and the server clock at 1000, `LeftTime` is 0, so the job is already
        // finished.
        return LeftTime() <= 0;
    }

    public void Dispose()
    {
        // Clears times, server id, payload and callback, but leaves event, id and `uid`;
        // `JobManager.RemoveJob` relies on the event still being readable after this call.
        m_StartTime = m_EndTime = m_ServerJobId = 0;
        Data = null;
        OnFinished = null;
    }

    public JobEvent GetJobEvent()
    {
        return m_Event;
    }

    /// <summary>
    /// Moves the end time earlier by `dt`, so end 1000 with `dt` 300 becomes 700; a finished job is
    /// left unchanged and `false` is returned.
    /// </summary>
    public bool Speedup(int dt)
    {
        if (!IsFinished())
        {
            m_EndTime -= dt;
            return true;
        }

        return false;
    }

    public long StartTime()
    {
        return m_StartTime;
    }

    public long EndTime()
    {
        return m_EndTime;
    }

    public long Duration()
    {
        return m_EndTime - m_StartTime;
    }

    public long LeftTime()
    {
        return m_EndTime - NetServerTime.inst.ServerTimestamp;
    }

    public double LeftTimeInMillisecond()
    {
        return m_EndTime - NetServerTime.inst.UpdateTime;
    }

    /// <summary>
    /// Returns false when `Data` is not a `Hashtable`, has no "helped" key, or holds text that
    /// `bool.TryParse` rejects.
    /// </summary>
    public bool IsHelped()
    {
        System.Collections.Hashtable hash = Data as System.Collections.Hashtable;
        bool helped = false;
        if (hash != null && hash.Contains("helped"))
        {
            bool.TryParse(hash["helped"].ToString(), out helped);
        }
        return helped;
    }
    
    public long MarchID
	{
		get
		{
			System.Collections.Hashtable hash = Data as System.Collections.Hashtable;
			long marchID = 0;
			if(hash != null && hash.Contains("march_id"))
			{
				long.TryParse(hash["march_id"].ToString(), out marchID);
			}
			return marchID;
		}
	}

    /// <summary>
    /// Unlike `MarchID`, which returns 0 when absent, a missing "rally_id" yields -1.
    /// </summary>
    public long RallyID
    {
        get
        {
            System.Collections.Hashtable hash = Data as System.Collections.Hashtable;
            long ret = -1;
            if (hash != null && hash.Contains("rally_id"))
            {
                long.TryParse(hash["rally_id"].ToString(), out ret);
            }
            return ret;
        }
    }
}
