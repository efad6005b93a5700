/*
 * One dice score box tier: its level, the score needed, and up to five reward id and count pairs,
 * exposed together as Rewards. ConfigDiceScoreBox keeps these tiers in a list sorted by level.
 */
#pragma warning disable 1591
using System.Collections.Generic;

/// <summary>
/// Excel Class
/// </summary>
public class DiceScoreBoxInfo {
    ///<summary>get:ID value:long</summary>
    public long internalId;
    // id
    [Config( Name = "id" )]
    public string id;
    // 层次id
    [Config( Name = "level" )]
    public int level;
    // 需要积分数量
    [Config( Name = "score" )]
    public int score;
    // 道具id1
    [Config( Name = "rewards_1" )]
    public long rewardId1;
    // 道具数量1
    [Config( Name = "rewards_value_1" )]
    public int rewardValue1;
    // 道具id2
    [Config( Name = "rewards_2" )]
    public long rewardId2;
    // 道具数量2
    [Config( Name = "rewards_value_2" )]
    public int rewardValue2;
    // 道具id3
    [Config( Name = "rewards_3" )]
    public long rewardId3;
    // 道具数量3
    [Config( Name = "rewards_value_3" )]
    public int rewardValue3;
    // 道具id4
    [Config( Name = "rewards_4" )]
    public long rewardId4;
    // 道具数量4
    [Config( Name = "rewards_value_4" )]
    public int rewardValue4;
    // 道具id5
    [Config( Name = "rewards_5" )]
    public long rewardId5;
    // 道具数量5
    [Config( Name = "rewards_value_5" )]
    public int rewardValue5;
    /// <summary>
    /// Built on the first read of Rewards and reused afterwards, so later changes to the reward
    /// fields do not reach it.
    /// </summary>
    private List<Reward.RewardsValuePair> _rewards;
    public List<Reward.RewardsValuePair> Rewards {
        get {
            if( _rewards == null ) {
                _rewards = new List<Reward.RewardsValuePair>();
                // rewardId1..5 and rewardValue1..5 sit in matching positions, so index i pairs
                // each id with its count.
                long[] reward = new long[] {
                    rewardId1,
                    rewardId2,
                    rewardId3,
                    rewardId4,
                    rewardId5
                };
                int[] reward_value = new int[] {
                    rewardValue1,
                    rewardValue2,
                    rewardValue3,
                    rewardValue4,
                    rewardValue5
                };
                // All five pairs are added, including any whose id and count are 0, so the list
                // always holds five entries.
                for( int i = 0; i < reward.Length; i++ ) {
                    _rewards.Add( new Reward.RewardsValuePair( reward[ i ], reward_value[ i ] ) );
                }
            }
            return _rewards;
        }
    }
}
