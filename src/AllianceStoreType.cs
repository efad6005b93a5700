/// <summary>
/// The two sides of the alliance store: stocking with alliance fund, buying with honor.
/// </summary>
public enum AllianceStoreType
{
    Fund,
    Honor,
}
