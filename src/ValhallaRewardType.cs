/// <summary>
/// Non-item rewards of Valhalla sacrifices and achievements, and the sanctum blessing.
/// </summary>
public enum ValhallaRewardType
{
    Prestige,
    Crystal,
    ValorCoin,
    Blessing,
}
