/// <summary>
/// Ore base, ore rate, owning alliance id and timestamp.
/// </summary>
public class AllianceWarOreCalcModel
{
    private long acOreBase; //基础矿产
    private long acOreDelta; //矿产速度
    private long acOwnerAllianceID; //所有者联盟ID
    private long acUtime; //时间戳
}
