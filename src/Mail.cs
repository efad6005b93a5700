/// <summary>Mail constants.</summary>
public static class Mail
{
    /// <summary>State of a mail's attachments ("attachment_status").</summary>
    public enum ATTACHMENT_STATUS
    {
        None = 0,
        /// <summary>Attached and not yet collected.</summary>
        NotReceived = 1,
        Received = 2,
    }
}
