/// <summary>
/// A way to summon heroes at the hero temple: what it costs (its currency and price), which summon
/// it sends, the currency's icon, and where to get more of the currency.
/// </summary>
public abstract class HeroRecruitData
{
    /// <summary>
    /// Summon kinds, numbered as the summon group ids of the hero summon table.
    /// </summary>
    public enum SUMMON_TYPE
    {
        SUMMON_TYPE_LEGEND = 1,
        SUMMON_TYPE_LEGEND_TEN = 2,
    }

    /// <summary>
    /// How much of the currency the player has.
    /// </summary>
    public abstract long GetCurrency();

    /// <summary>
    /// Price of one summon.
    /// </summary>
    public abstract long GetPrice();

    public abstract int GetSummonType();

    /// <summary>
    /// Sprite name of the currency.
    /// </summary>
    public abstract string GetIcon();

    /// <summary>
    /// The player lacks currency for the price: offers to get more.
    /// </summary>
    public abstract void ShowStore(int price);
}
