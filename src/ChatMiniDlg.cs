using UnityEngine;

/// <summary>
/// One-line chat bar on the main HUD. It remembers which channel the chat was last read in
/// (isKingdomChannel, set by the chat dialog) and a click opens the chat on that channel, with the
/// contact invitations waiting for an answer shown over it when there are any.
/// </summary>
public class ChatMiniDlg : MonoBehaviour
{
    public bool isKingdomChannel = true;

    public void OnClick()
    {
        Chat.ChatDlg.Parameter param = new Chat.ChatDlg.Parameter();
        param.channelType = isKingdomChannel ? Chat.ChatDlg.Parameter.ChannelType.kingdom : Chat.ChatDlg.Parameter.ChannelType.alliance;
        param.isOpenFriend = DB.DBManager.inst.DB_Contacts.invited.Count > 0;
        UI.UIManager.inst.OpenDlg("Chat/ChatDlg", param, true, true, true);
    }
}
