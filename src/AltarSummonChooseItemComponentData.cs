/// <summary>
/// Carries the altar summon reward id that a choice tile reads in Init.
/// </summary>
public class AltarSummonChooseItemComponentData : IComponentData
{
    public long altarSummonRewardId;
}
