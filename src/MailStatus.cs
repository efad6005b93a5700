/// <summary>Read state of a mail ("status" of a mail record): 0 unread, any other value read.</summary>
public enum MailStatus
{
    Unread = 0,
    Read = 2,
}
