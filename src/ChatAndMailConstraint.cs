using System.Collections;

/// <summary>
/// Chat and mail limits the server puts on the player, from the login payload's
/// "chat_mail_constraint" table (1 = limited): "chat" (no sending), "room" (no chat rooms),
/// "contact" (no contact list).
/// </summary>
public class ChatAndMailConstraint
{
    private static ChatAndMailConstraint _instance;

    public static ChatAndMailConstraint Instance
    {
        get
        {
            if (_instance == null)
                _instance = new ChatAndMailConstraint();
            return _instance;
        }
    }

    public bool IsChatLimited { get; private set; }
    public bool IsRoomLimited { get; private set; }
    public bool IsContactLimited { get; private set; }

    public void Decode(Hashtable payload)
    {
        Hashtable limits = payload != null ? payload["chat_mail_constraint"] as Hashtable : null;
        if (limits == null)
            return;
        IsChatLimited = Utils.TryParseLong(limits, "chat") != 0;
        IsRoomLimited = Utils.TryParseLong(limits, "room") != 0;
        IsContactLimited = Utils.TryParseLong(limits, "contact") != 0;
    }

    public void Dispose()
    {
        IsChatLimited = IsRoomLimited = IsContactLimited = false;
    }
}
