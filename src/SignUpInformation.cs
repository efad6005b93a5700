using System.Collections;

/// <summary>
/// Registration state of the player's alliance for the cross-kingdom tournament, read from the
/// tournament info reply ("anniversary2:getInfo") and updated by the register/unregister replies.
/// </summary>
public class SignUpInformation
{
    public bool AlreadySignUp;
    public bool RegisterEnd;
    public long KingdomCount;
    public long SignUpCdTime;

    /// <summary>
    /// Seconds left before the alliance may sign up again (0 when it may).
    /// </summary>
    public long SignUpCd
    {
        get
        {
            long left = SignUpCdTime - NetServerTime.inst.ServerTimestamp;
            return left > 0 ? left : 0;
        }
    }

    public void Decode(Hashtable source)
    {
        if (source == null)
            return;

        DB.DatabaseTools.UpdateData(source, "is_registered", ref AlreadySignUp);
        DB.DatabaseTools.UpdateData(source, "register_end", ref RegisterEnd);
        DB.DatabaseTools.UpdateData(source, "world_num", ref KingdomCount);
        DB.DatabaseTools.UpdateData(source, "register_cd_time", ref SignUpCdTime);
    }
}
