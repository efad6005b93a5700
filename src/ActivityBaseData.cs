/*
 * Holds the shared timing and id fields of an activity and fills them from a Hashtable in Decode.
 * IsStart and RemainTime compare those times with NetServerTime's server timestamp. Subclasses can
 * override the virtual members and use AddDict and AddList to collect positive ids without
 * duplicates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActivityBaseData
{
    public enum ActivityType
    {
        None,
        TimeLimit,
        AllianceBoss,
        AllianceActivity,
        AllianceWar,
        Festival,
        Knight,
        Personal,
        WorldBoss,
        DKArena,
        PeakednessBattle
    }

    ActivityType _type;
    long _startTime;
    long _endTime;
    long _activityId;

    struct Params
    {
        public const string START_TIME = "start_time";
        public const string END_TIME = "end_time";
        public const string ACTIVITY_MAIN_ID = "activity_id";
    }

    public virtual ActivityType Type
    {
        get { return _type; }
        set { _type = value; }
    }

    /// <summary>
    /// A key that is missing or null leaves its field unchanged. A value that fails long.TryParse
    /// sets the field to 0, which then makes IsEmpty true for the time fields.
    /// </summary>
    public virtual void Decode(Hashtable source)
    {
        if (source == null)
            return;
        string tempStr = string.Empty;
        if (source.ContainsKey(Params.START_TIME) && source[Params.START_TIME] != null)
        {
            tempStr = source[Params.START_TIME].ToString();
            long.TryParse(tempStr, out _startTime);
        }

        if (source.ContainsKey(Params.END_TIME) && source[Params.END_TIME] != null)
        {
            tempStr = source[Params.END_TIME].ToString();
            long.TryParse(tempStr, out _endTime);
        }

        if (source.ContainsKey(Params.ACTIVITY_MAIN_ID) && source[Params.ACTIVITY_MAIN_ID] != null)
        {
            tempStr = source[Params.ACTIVITY_MAIN_ID].ToString();
            long.TryParse(tempStr, out _activityId);
        }
    }

    /// <summary>
    /// Only the two times are reset; _type and _activityId keep their values, and IsEmpty becomes
    /// true.
    /// </summary>
    public virtual void Clear()
    {
        _startTime = 0;
        _endTime = 0;
    }

    public virtual bool IsEmpty()
    {
        // True when either time is zero or negative, for example after Clear or when Decode never
        // saw start_time.
        return _startTime <= 0 || _endTime <= 0;
    }

    public long StartTime { get { return _startTime; } }
    public long EndTime { get { return _endTime; } set { _endTime = value; } }
    public virtual long ActivityId { get { return _activityId; } }


    /// <summary>
    /// Ignores a key or value of zero or less, and keeps the first value stored for a key, so later
    /// duplicates are dropped.
    /// </summary>
    protected void AddDict(Dictionary<long, long> souces, long key, long value)
    {
        if (key <= 0 || value <= 0)
        {
            return;
        }

        if (souces.ContainsKey(key))
        {
            return;
        }
        souces.Add(key, value);
    }

    /// <summary>
    /// Same rule for lists: only positive values, each added at most once.
    /// </summary>
    protected void AddList(List<long> souces, long value)
    {
        if (value <= 0)
        {
            return;
        }

        if (souces.Contains(value))
        {
            return;
        }
        souces.Add(value);
    }

    public virtual bool IsStart()
    {
        // Running means start <= now < end, so at exactly EndTime the activity already counts as
        // over.
        return _startTime <= NetServerTime.inst.ServerTimestamp && _endTime > NetServerTime.inst.ServerTimestamp;
    }

    public virtual long RemainTime
    {
        get
        {
            // While running this is the time left until the end; otherwise it is the time until
            // the start, which is negative once the activity has ended (start 100, end 200, now
            // 250 gives -150).
            if (IsStart())
                return EndTime - NetServerTime.inst.ServerTimestamp;
            else
            {
                return StartTime - NetServerTime.inst.ServerTimestamp;
            }
        }
    }
}
