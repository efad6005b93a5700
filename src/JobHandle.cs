/*
 * Wraps a reference to a pooled `Job` so outside code can hold on to a job safely after
 * `JobManager` removes it. Removal sets `weakPtr` to null, and from then on every member skips the
 * job and returns a fixed default instead of touching a recycled object. The defaults are: 0 for
 * ids and times, null for callback and payload, false for the kind flags, `JOB_UNKNOWN` for the
 * event, and true for `IsFinished` and `IsHelped`. The implicit bool conversion lets callers test
 * a handle's liveness with a plain `if (handle)`.
 */
using UnityEngine;
        
public class JobHandle
{
    /// <summary>
    /// Set when the manager creates the job and set to null when the manager removes it; once null,
    /// every member below falls back to its default.
    /// </summary>
    public Job weakPtr;

    /// <summary>
    /// False both for a null handle reference and for a handle whose job has been removed.
    /// </summary>
    public static implicit operator bool(JobHandle handle)
    {
        return handle != null && !handle.IsNull();
    }

    public bool IsNull()
    {
        return weakPtr == null;
    }

    public long UID
    {
        get 
        {
            if (!IsNull())
            {
                return weakPtr.uid;
            }
            return 0;
        }
    }

    /// <summary>
    /// Writes to a handle with no job are silently dropped.
    /// </summary>
    public System.Action OnFinished
    {
        get
        {
            if (!IsNull())
            {
                return weakPtr.OnFinished;
            }

            return null;
        }
        set 
        { 
            if (!IsNull())
            {
                weakPtr.OnFinished = value;
            }
        }
    }

    public override string ToString()
    {
        if (weakPtr == null)
            return "<NULL>";
        return weakPtr.ToString();
    }

    public System.Object Data
    {
        get
        {
            if (!IsNull())
            {
                return weakPtr.Data;
            }
            return null;
        }
        set
        {
            if (!IsNull())
            {
                weakPtr.Data = value;
            }
        }
    }

    /// <summary>
    /// A handle with no job reads as finished, so the manager's per-second loop skips it without
    /// firing anything.
    /// </summary>
    public bool IsFinished()
    {
        if (!IsNull())
        {
            return weakPtr.IsFinished();
        }
        return true;
    }

    public JobEvent GetJobEvent()
    {
        if (!IsNull())
        {
            return weakPtr.GetJobEvent();
        }

        // `JOB_UNKNOWN` is returned for a removed job, so class-index lookups on such a handle
        // find nothing.
        return JobEvent.JOB_UNKNOWN;
    }

    /// <summary>
    /// Forwards to `Job.Reset`, where a non-positive start or end keeps the existing value.
    /// </summary>
    public void Reset(long startTime, long enedTime)
    {
        if (!IsNull())
        {
            weakPtr.Reset(startTime, enedTime);
        }
    }

    public void Reset(JobEvent evt, long startTime, long endTime)
    {
        if (!IsNull())
        {
            weakPtr.Reset(evt, startTime, endTime);
        }
    }

    public bool Speedup(int dt)
    {
        if (!IsNull())
        {
            return weakPtr.Speedup(dt);
        }

        return false;
    }

    public void Update(int timestamp)
    {
        if (!IsNull())
        {
            weakPtr.Update(timestamp);
        }
    }

    public long StartTime()
    {
        if (!IsNull())
        {
            return weakPtr.StartTime();
        }

        return 0;
    }

    public long EndTime()
    {
        if (!IsNull())
        {
            return weakPtr.EndTime();
        }

        return 0;
    }

    public long Duration()
    {
        if (!IsNull())
        {
            return weakPtr.Duration();
        }

        return 0;
    }

    public long LeftTime()
    {
        if (!IsNull())
        {
            return weakPtr.LeftTime();
        }

        return 0;
    }

    public double LeftTimeInMillisecond()
    {
        if (!IsNull())
        {
            return weakPtr.LeftTimeInMillisecond();
        }

        return 0;
    }

    public long GetJobID()
    {
        if (!IsNull())
        {
            return weakPtr.GetId();
        }

        return 0;
    }

    public long ServerJobID
    {
        get { if (!IsNull()) return weakPtr.ServerJobID; return 0; }
        set { if (!IsNull()) weakPtr.ServerJobID = value;}
    }

    public bool IsClientJob
    {
        get{
            if (!IsNull())
            {
                return weakPtr.ByClient;
            }
            return false;
        }
    }

    public bool IsTrueJob
    {
        get { if (!IsNull()) return weakPtr.IsTrueJob; return false; }
    }

    public bool IsFakeJob
    {
        get { if (!IsNull()) return weakPtr.IsFakeJob; return false; }
    }

    public bool IsRealJob
    {
        get { if (!IsNull()) return weakPtr.IsRealJob; return false; }
    }
    
    /// <summary>
    /// Defaults to true when the job is gone, the opposite of `Job.IsHelped`, which defaults to
    /// false when the key is missing.
    /// </summary>
    public bool IsHelped()
    {
        if (!IsNull())
        {
            return weakPtr.IsHelped();
        }
        return true;
    }
    
    public long MarchID
	{
		get
		{
			if (!IsNull())
			{
				return weakPtr.MarchID;
			}
			return 0;
		}
	}

    /// <summary>
    /// The -1 fallback matches the value `Job.RallyID` gives for a missing key, so callers see one
    /// "no rally" value in both cases.
    /// </summary>
    public long RallyID
    {
        get
        {
            if (!IsNull())
            {
                return weakPtr.RallyID;
            }
            return -1;
        }
    }
}
