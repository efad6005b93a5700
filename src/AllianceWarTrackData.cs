/*
 * Holds one tracking result for an enemy alliance, decoded from a server hashtable. It covers the
 * tracking window and refresh times, who started the track, the tracked fortress and each tracked
 * member. Decode first resets most of the state, then builds one TrackMemberData per usable entry
 * under "users". The remaining properties combine the decoded times with the server clock and game
 * config. They tell whether tracking is active, what it costs, whether the player's gold covers
 * it, and how many whole hours it lasts, rounded up.
 */
using System.Collections.Generic;
using System.Collections;
using DB;

public class AllianceWarTrackData
{
    public class TrackMemberData
    {
        private string _name;
        private string _kxy;
        private string _title;
        private long _power;
        private long _uid;
        private long _portrait;

        /// <summary>
        /// Fields are filled only when data is non-null; otherwise uid also stays 0.
        /// </summary>
        public TrackMemberData(long uid, Hashtable data)
        {
            if (data != null)
            {
                _uid = uid;
                DatabaseTools.UpdateData(data, "name", ref _name);
                DatabaseTools.UpdateData(data, "kxy", ref _kxy);
                DatabaseTools.UpdateData(data, "title", ref _title);
                DatabaseTools.UpdateData(data, "troops_power", ref _power);
                DatabaseTools.UpdateData(data, "portrait", ref _portrait);
            }
        }

        public string Name
        {
            get { return _name; }
        }
        
        /// <summary>
        /// Parsed on every access from a "k:x:y" string, so "12:340:560" gives (12, 340, 560). A
        /// string of any other shape gives (-1, -1, -1). A part that fails to parse becomes 0,
        /// because TryParse writes 0 on failure.
        /// </summary>
        public Coordinate Location
        {
            get
            {
                long k = -1, x = -1, y = -1;
                if (!string.IsNullOrEmpty(_kxy))
                {
                    string[] list = _kxy.Split(':');
                    if (list != null && list.Length == 3)
                    {
                        long.TryParse(list[0], out k);
                        long.TryParse(list[1], out x); 
                        long.TryParse(list[2], out y); 
                    }
                }

                 return new Coordinate(k, x, y);
            }
        }

        public string Title
        {
            get { return _title; }
        }

        public long Power
        {
            get { return _power; }
        }

        public long Uid
        {
            get { return _uid; }
        }

        public long Portrait
        {
            get { return _portrait; }
        }
    }
    
    /// <summary>
    /// Used below to turn seconds into whole hours.
    /// </summary>
    private const int ONE_HOUR_SECONDS = 3600;
    private long _lastRefreshTime = 0;
    private long _trackEndTime = 0;
    private long _nextRefreshTime = 0;
    private long _startTrackUid = 0;
    private string _startTracker = string.Empty;
    private bool _fromCache = false;
    private List<TrackMemberData> _memberDataList = new List<TrackMemberData>();
    private string _trackedFortressLocation;

    public long LastRefreshTime
    {
        get { return _lastRefreshTime; }
    }

    public long TrackEndTime
    {
        get { return _trackEndTime; }
    }

    public long NextRefreshTime
    {
        get { return _nextRefreshTime; }
    }

    public long StartTrackUid
    {
        get { return _startTrackUid; }
    }

    public bool FromCache
    {
        get { return _fromCache; }
    }

    public List<TrackMemberData> MemberDataList
    {
        get { return _memberDataList; }
    }

    /// <summary>
    /// Parsed the same way as a member location: "k:x:y", with (-1, -1, -1) for an empty or
    /// malformed value.
    /// </summary>
    public Coordinate TrackedFortressLocation
    {
        get
        {
            long k = -1, x = -1, y = -1;
            if (!string.IsNullOrEmpty(_trackedFortressLocation))
            {
                string[] list = _trackedFortressLocation.Split(':');
                if (list != null && list.Length == 3)
                {
                    long.TryParse(list[0], out k);
                    long.TryParse(list[1], out x);
                    long.TryParse(list[2], out y);
                }
            }

            return new Coordinate(k, x, y);
        }
    }

    public bool IsTracking
    {
        // An end time of 0, as left by Clear, counts as not tracking.
        get { return NetServerTime.inst.ServerTimestamp < TrackEndTime; }
    }

    public int TrackCost
    {
        get 
        {
            GameConfigInfo gci = ConfigManager.inst.DB_GameConfig.GetData("alliance_warfare_track_cost");
            // The cost is 0 when the config entry is missing, which also makes IsGoldEnough2Track
            // true for any non-negative gold.
            return gci != null ? gci.ValueInt : 0;
        }
    }

    public bool IsGoldEnough2Track
    {
        get { return PlayerData.inst.userData.currency.gold >= TrackCost; }
    }

    /// <summary>
    /// While tracking, this uses the remaining seconds; otherwise it uses the configured duration.
    /// When that config is missing, the non-positive remaining time is kept and 0 is returned. A
    /// partial hour rounds up, so 5400 s gives 2 and 7200 s gives 2.
    /// </summary>
    public long TrackingDuration
    {
        get
        {
            long duration = TrackEndTime - NetServerTime.inst.ServerTimestamp;
            if (!IsTracking)
            {
                GameConfigInfo gci = ConfigManager.inst.DB_GameConfig.GetData("alliance_warfare_track_duration");
                if (gci != null)
                {
                    duration = gci.ValueInt;
                }
            }

            if (duration > 0)
            {
                long hour = duration / ONE_HOUR_SECONDS;
                long min = duration % ONE_HOUR_SECONDS;
                if (min > 0)
                {
                    return hour + 1;
                }
                else
                {
                    return hour;
                }
            }

            return 0;
        }
    }

    public string StartTracker
    {
        get { return _startTracker; }
    }

    /// <summary>
    /// Linear search over members by uid. Returns an empty string when no member matches.
    /// </summary>
    public string GetByTrackingName(long uid)
    {
        for (int i = 0; i < MemberDataList.Count; i++)
        {
            if (MemberDataList[i].Uid == uid)
                return MemberDataList[i].Name;
        }

        return string.Empty;
    }

    private void Clear()
    {
        _nextRefreshTime = 0;
        _trackEndTime = 0;
        _startTrackUid = 0;
        _lastRefreshTime = 0;
        _fromCache = false;
        _memberDataList.Clear();
    }
    
    public void Decode(Hashtable data)
    {
        if (data == null)
            return;

        // Resets the times, starter uid, cache flag and member list before reading. Keys absent
        // from data therefore leave those fields at 0, false or empty.
        Clear();

        DatabaseTools.UpdateData(data, "next_refresh_time", ref _nextRefreshTime);
        DatabaseTools.UpdateData(data, "from_cache", ref _fromCache);
        DatabaseTools.UpdateData(data, "track_end_time", ref _trackEndTime);
        DatabaseTools.UpdateData(data, "start_track_uid", ref _startTrackUid);
        DatabaseTools.UpdateData(data, "start_track_name", ref _startTracker);
        DatabaseTools.UpdateData(data, "last_refresh_time", ref _lastRefreshTime);
        DatabaseTools.UpdateData(data, "fortress", ref _trackedFortressLocation);

        // Members are keyed by uid string. A key that fails to parse yields uid 0, and an entry
        // that is not a hashtable is skipped. List order follows the hashtable's enumeration.
        if (data.ContainsKey("users") && data["users"] != null)
        {
            Hashtable trackMembers = data["users"] as Hashtable;
            if (trackMembers != null)
            {
                _memberDataList.Clear();
                IEnumerator e = trackMembers.Keys.GetEnumerator();
                while (e.MoveNext())
                {
                    long uid = 0;
                    long.TryParse(e.Current.ToString(), out uid);
                    Hashtable memberData = trackMembers[e.Current.ToString()] as Hashtable;
                    if (memberData != null)
                    {
                        _memberDataList.Add(new TrackMemberData(uid, memberData));
                    }
                }
            }
        }
    }
}
