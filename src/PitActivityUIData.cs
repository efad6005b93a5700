/// <summary>
/// Event-centre entry of the pit exploration (fire kingdom) event; opens it through its payload.
/// </summary>
public class PitActivityUIData : ActivityBaseUIData
{
    /// <summary>
    /// Null when Data is missing or is not pit data; every member below falls back on that.
    /// </summary>
    protected PitActivityData PitData
    {
        get { return Data as PitActivityData; }
    }

    public override ActivityType Type
    {
        get { return ActivityType.Pit; }
    }

    public override string EventKey
    {
        get { return "pit"; }
    }

    public override string ActivityName
    {
        get { return Utils.XLAT("event_fire_kingdom_name"); }
    }

    public override string ActivityDesc
    {
        get { return Utils.XLAT("event_fire_kingdom_description"); }
    }

    public override string IconPath
    {
        get { return "Texture/Events/icon_fire_kingdom"; }
    }

    public override long StartTime
    {
        get { return PitData != null ? PitData.StartTime : 0; }
    }

    public override long EndTime
    {
        get { return PitData != null ? PitData.EndTime : 0; }
    }

    public override bool IsStart()
    {
        return PitData != null && PitData.IsActivityOpened;
    }

    /// <summary>
    /// The exact opposite of IsStart: finished whenever the data is missing or the pit is not open.
    /// </summary>
    public override bool IsFinish()
    {
        return PitData == null || !PitData.IsActivityOpened;
    }

    /// <summary>
    /// While closed, the time until the pit opens again.
    /// </summary>
    public override long GetRemainTime()
    {
        if (PitData == null)
            return 0;
        long now = NetServerTime.inst.ServerTimestamp;
        // While open, the count runs to EndTime. While closed, it runs to ReopenTime when that is
        // set, otherwise to StartTime. Example: closed, ReopenTime 0, StartTime 7200 and now 3600
        // give 3600.
        long target = PitData.IsActivityOpened ? PitData.EndTime : (PitData.ReopenTime > 0 ? PitData.ReopenTime : PitData.StartTime);
        // A target that has already passed gives 0, never a negative time.
        return target > now ? target - now : 0;
    }

    public override string TimePre
    {
        get { return "event_starts_num"; }
    }

    public override void DisplayActivityDetail()
    {
        // The detail opens the pit scene through the payload; this class keeps no scene state.
        PitExplorePayload.Instance.ShowPitActivityScene();
    }
}
