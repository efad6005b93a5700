/// <summary>
/// One gift type row with internal id, text id, IAP_ID, gift points and icon.
/// </summary>
public class Gift_TypeInfo
{
    public long internalId;
    public string ID;
    public string IAP_ID;
    public int Gift_Points;
    public string Icon;
}
