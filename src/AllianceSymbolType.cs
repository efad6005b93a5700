/// <summary>
/// Part of an alliance banner; the banner table's "type" column holds these numbers.
/// </summary>
public enum AllianceSymbolType
{
    None = 0,
    Flag = 1,
    Shield = 2,
    Pattern = 3,
}
