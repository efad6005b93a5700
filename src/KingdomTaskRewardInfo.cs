/// <summary>
/// One kingdom task reward tier: the kingdom score needed, a kingdom buff id, and up to seven
/// reward id and value pairs read from numbered columns. Unlike most info classes here, it keys by
/// an int internalId.
/// </summary>
public class KingdomTaskRewardInfo
{
    private const int MAX_REWARD_COUNT = 7;
    public int internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "kingdom_score_req")]
    public int kingdomScoreReq;

    [Config(Name = "kingdom_buff_id")]
    public int kingdomBuffID;

    [Config(Name = "reward_id_1")]
    public int rewardID_1;

    [Config(Name = "reward_value_1")]
    public int rewardValue_1;

    [Config(Name = "reward_id_2")]
    public int rewardID_2;

    [Config(Name = "reward_value_2")]
    public int rewardValue_2;

    [Config(Name = "reward_id_3")]
    public int rewardID_3;

    [Config(Name = "reward_value_3")]
    public int rewardValue_3;

    [Config(Name = "reward_id_4")]
    public int rewardID_4;

    [Config(Name = "reward_value_4")]
    public int rewardValue_4;

    [Config(Name = "reward_id_5")]
    public int rewardID_5;

    [Config(Name = "reward_value_5")]
    public int rewardValue_5;

    [Config(Name = "reward_id_6")]
    public int rewardID_6;

    [Config(Name = "reward_value_6")]
    public int rewardValue_6;

    [Config(Name = "reward_id_7")]
    public int rewardID_7;

    [Config(Name = "reward_value_7")]
    public int rewardValue_7;

	/// <summary>
	/// Sized by MAX_REWARD_COUNT, which is 7, giving one slot per reward_id_N and reward_value_N
	/// column pair; unlike those fields, these arrays carry no Config attribute.
	/// </summary>
	public int[] rewardIDList = new int[MAX_REWARD_COUNT];
	public int[] rewardValueList = new int[MAX_REWARD_COUNT];
}
