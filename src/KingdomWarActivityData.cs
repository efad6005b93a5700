using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Throne invasion (kingdom war): the kingdoms taking part and the war window. Before the war the
/// countdown runs to its start, during it to the next change of kingdoms (its end).
/// </summary>
public class KingdomWarActivityData : ActivityBaseData
{
    /// <summary>
    /// One kingdom of the war: its id, name and its king.
    /// </summary>
    public class KingdomInfo
    {
        public long worldId;
        public string name = string.Empty;
        public string kingName = string.Empty;
        public string kingAllianceAcronym = string.Empty;
        public long kingPortrait;
        public string kingIcon = string.Empty;

        public void Decode(Hashtable source)
        {
            if (source == null)
                return;
            DB.DatabaseTools.UpdateData(source, "world_id", ref worldId);
            DB.DatabaseTools.UpdateData(source, "name", ref name);
            DB.DatabaseTools.UpdateData(source, "king_name", ref kingName);
            DB.DatabaseTools.UpdateData(source, "acronym", ref kingAllianceAcronym);
            DB.DatabaseTools.UpdateData(source, "portrait", ref kingPortrait);
            DB.DatabaseTools.UpdateData(source, "icon", ref kingIcon);
        }
    }

    private List<KingdomInfo> _datas = new List<KingdomInfo>();
    private long _warStartTime;

    public List<KingdomInfo> Datas
    {
        get { return _datas; }
    }

    public override ActivityType Type
    {
        get { return ActivityType.None; }
    }

    /// <summary>
    /// The war itself has begun (the event may be listed before).
    /// </summary>
    public bool IsInWar
    {
        get
        {
            long now = NetServerTime.inst.ServerTimestamp;
            long start = _warStartTime > 0 ? _warStartTime : StartTime;
            return start <= now && now < EndTime;
        }
    }

    public override long RemainTime
    {
        get
        {
            long now = NetServerTime.inst.ServerTimestamp;
            long start = _warStartTime > 0 ? _warStartTime : StartTime;
            if (now < start)
                return start - now;
            return EndTime - now;
        }
    }

    /// <summary>
    /// Reads "war_start_time" and "kingdoms" (list of kingdom tables) besides the common times.
    /// </summary>
    public override void Decode(Hashtable source)
    {
        if (source == null)
            return;
        base.Decode(source);
        DB.DatabaseTools.UpdateData(source, "war_start_time", ref _warStartTime);
        if (source.ContainsKey("kingdoms"))
        {
            ArrayList list = source["kingdoms"] as ArrayList;
            _datas.Clear();
            if (list != null)
            {
                foreach (object entry in list)
                {
                    KingdomInfo info = new KingdomInfo();
                    info.Decode(entry as Hashtable);
                    _datas.Add(info);
                }
                _datas.Sort((a, b) => a.worldId.CompareTo(b.worldId));
            }
        }
    }

    public override void Clear()
    {
        base.Clear();
        _warStartTime = 0;
        _datas.Clear();
    }
}
