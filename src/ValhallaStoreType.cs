/// <summary>
/// Currency of a Valhalla store purchase; its number is the "type" the store history request sends
/// (0 valor coin, 1 sacrifice crystal).
/// </summary>
public enum ValhallaStoreType
{
    ValorCoin = 0,
    SacrificeCrystal = 1,
}
