/// <summary>
/// One rank band of an alliance ranking's rewards (the alliance war and anniversary rank tables):
/// ranks rank_min to rank_max (inclusive) of a round get fund and honor, items for the alliance
/// and items for each member.
/// </summary>
public class AllianceRewardsInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;

    [Config(Name = "round")]
    public int round;

    [Config(Name = "rank_min")]
    public int rank_min;

    [Config(Name = "rank_max")]
    public int rank_max;

    [Config(Name = "fund")]
    public int fund;

    [Config(Name = "honor")]
    public int honor;

    [Config(Name = "AllianceRewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward allianceRewards;

    [Config(Name = "IndividualRewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward individualRewards;
}
