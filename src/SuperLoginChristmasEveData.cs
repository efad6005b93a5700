/*
 * Christmas Eve group data, exposing the same reward states as its base class.
 */
using System.Collections.Generic;

public class SuperLoginChristmasEveData : SuperLoginBaseData
{
    public override Dictionary<int, int> RewardStateDict { get { return _rewardStateDict; } }
}
