/// <summary>
/// A plain holder of a player's stronghold, resource amounts and their limits, ingredient,
/// experience, level and gold; it has no behaviour of its own.
/// </summary>
public class PlayerResourceData
{
    public int mStronghold;
    public long mSilver;
    public long mWood;
    public long mFood;
    public long mOre;
    public int mIngredient;

    public long mSilverLimit;
    public long mWoodLimit;
    public long mFoodLimit;
    public long mOreLimit;

    public int mExperience;
    public int mLevel;

    public long mGold;
}
