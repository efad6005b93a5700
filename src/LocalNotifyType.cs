/// <summary>Red-dot notices counted on the client.</summary>
public enum LocalNotifyType
{
    /// <summary>The anniversary arena's notice.</summary>
    AnniversaryArina = 1,
}
