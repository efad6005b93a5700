using System.Collections.Generic;

/// <summary>
/// Rank reward data an activity offers its rank and requirement screens: the first place's reward
/// items (ids, and id to amount) and the texts telling how to earn points.
/// </summary>
public interface IRankUIRewardData
{
    List<long> GetRankTopOneItems();
    Dictionary<long, long> GetRankTopOneRewardItems();
    List<string> GetRequirementDesc();
}
