/// <summary>
/// One source's share of a benefit total: its value, and for a timed source (an item in use) the
/// id of the job that ends it in arg (0 when it has none).
/// </summary>
public class BenefitItem
{
    public long arg;
    public float value;
}
