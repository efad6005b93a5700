/// <summary>
/// Record of one shop benefit's display and purchase state, filled by the store popup and read by
/// an item render.
/// </summary>
public class MerlinTowerBenefitData
{
    public string benefitName;
    public string benefitIcon;
    public int price;
    public int currentLayer;
    public int boughtLayer;
    public int type;
    public float value;
    public int index;
    public bool isBought;
    public bool boughtInCurrentLayer;
    public PropertyDefinition.FormatType format;
}
