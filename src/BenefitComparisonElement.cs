/// <summary>One stat in a benefit comparison: its property id, the player's value and the other side's.</summary>
public class BenefitComparisonElement
{
    public string ID;
    public float value1;
    public float value2;

    public BenefitComparisonElement(string id, float selfValue, float otherValue)
    {
        ID = id;
        value1 = selfValue;
        value2 = otherValue;
    }
}
