/// <summary>
/// Errors JobManager reports through OnJobError.
/// </summary>
public enum JobError
{
    /// <summary>
    /// The server removed a job of this player that the client never had.
    /// </summary>
    RemoveNonExistJob,
}
