using System;

/// <summary>
/// One realm setting: its string key and an integer value.
/// </summary>
public class KingdomConfigInfo
{
    /// <summary>
    /// internal id, key for the base.
    /// </summary>
    public long internalId;
    public String String;
    public int Value;
    
    public KingdomConfigInfo(){}
}
