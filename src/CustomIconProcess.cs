/// <summary>Review state of an uploaded custom portrait.</summary>
public enum CustomIconProcess
{
    NONE = 0,
    /// <summary>Waiting for review.</summary>
    PROCESS = 1,
    VERIFIED = 2,
    ILLEGAL = 3,
}
