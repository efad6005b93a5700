using DB;
/// <summary>
/// Alliance rank data, it inherits RankData
/// </summary>
public class AllianceRankData : RankData {

    /// <summary>
    /// Properties start at defaults and are filled by the caller.
    /// </summary>
    public AllianceRankData () { }
    /// <summary>
    /// Gets or sets the alliance identifier.
    /// </summary>
    /// <value>The alliance identifier</value>
    public long AllianceId {
        get;
        set;
    }
    /// <summary>
    /// Gets or sets the user lang(UserDatas is null).
    /// </summary>
    /// <value>The lang.</value>
    public string Lang {
        get;
        set;
    }
    /// <summary>
    /// Set by the caller; nothing shown here reads or validates it.
    /// </summary>
    public long Member {
        get;
        set;
    }
}
