#pragma warning disable 1591

/// <summary>
/// Excel Class
/// </summary>
public class DestinySealCardInfo {
    ///<summary>get:ID value:long</summary>
    public long internalId;
    /// <summary>
    /// Step is matched against a value clamped to 1..9 in GetCardNumByStep, so rows outside that
    /// range are never found.
    /// </summary>
    [Config( Name = "id" )]
    public string ID;
    // 该档位的算命次数
    [Config( Name = "step" )]
    public long Step;
    // 该档位消耗的命运签数量
    [Config( Name = "card_num" )]
    public long CardNum;

}
