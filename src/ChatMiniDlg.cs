using UnityEngine;

/// <summary>
/// One-line chat bar on the main HUD. It remembers which channel the chat was last read in
/// (isKingdomChannel, set by the chat dialog) and a click opens the chat on that channel.
/// </summary>
public class ChatMiniDlg : MonoBehaviour
{
    public bool isKingdomChannel = true;

    public void OnClick()
    {
        Chat.ChatDlg.Parameter param = new Chat.ChatDlg.Parameter();
        param.channelType = isKingdomChannel ? Chat.ChatDlg.Parameter.ChannelType.kingdom : Chat.ChatDlg.Parameter.ChannelType.alliance;
        UI.UIManager.inst.OpenDlg("Chat/ChatDlg", param, true, true, true);
    }
}
