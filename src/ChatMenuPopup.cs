using UI;
using UnityEngine;

/// <summary>
/// Menu over another player in chat: private chat, profile, add to contacts, block, copy the
/// message, and for chat admins muting.
/// </summary>
public class ChatMenuPopup : Popup
{
    public class Paramer : PopupParameter
    {
        public long personalChannelId;
        public string personalName;
        public string senderCustomIcon;
        public long personalUid;
        /// <summary>1 when the player is a moderator (who cannot be muted or blocked).</summary>
        public int personMuteAdmin;
        public long personIcon;
        /// <summary>The message tapped (copied by the copy button).</summary>
        public string content;
    }

    public UILabel nameLabel;
    public UITexture portrait;
    public UIButton muteBtn;
    public UIButton blockBtn;

    private Paramer _param;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Paramer ?? new Paramer();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        if (nameLabel != null)
            nameLabel.text = _param.personalName;
        if (portrait != null)
            CustomIconLoader.Instance.requestCustomIcon(portrait, DB.UserData.GetPortraitIconPath(_param.personIcon), _param.senderCustomIcon);
        bool isMod = _param.personMuteAdmin == 1;
        if (muteBtn != null)
            muteBtn.gameObject.SetActive(!isMod && PlayerData.inst.moderatorInfo.IsModerator);
        if (blockBtn != null)
            blockBtn.gameObject.SetActive(!isMod);
    }

    /// <summary>Opens the chat on a private conversation with the player.</summary>
    public void OnPrivateChatClick()
    {
        Close();
        UIManager.inst.OpenDlg("Chat/ChatDlg", new Chat.ChatDlg.Parameter
        {
            channelType = Chat.ChatDlg.Parameter.ChannelType.personal,
            privateUid = _param.personalUid
        }, true, true, true);
    }

    public void OnProfileClick()
    {
        Close();
        UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail",
            new PlayerProfileDlgDetail.Parameter { uid = _param.personalUid }, true, true, true);
    }

    public void OnAddContactClick()
    {
        Close();
        ContactManager.AddContact(_param.personalUid, null);
    }

    public void OnBlockClick()
    {
        Close();
        ContactManager.BlockUser(_param.personalUid, null);
    }

    public void OnCopyClick()
    {
        Utils.SetClipboardText(_param.content);
        UIManager.inst.toast.Show(Utils.XLAT("toast_copied"));
        Close();
    }

    /// <summary>Moderators mute the player in chat (the mute popup asks for how long).</summary>
    public void OnMuteClick()
    {
        Close();
        UIManager.inst.OpenPopup("Chat/ChatMutePopup", new ChatMutePopup.Paramer
        {
            personalName = _param.personalName,
            personalUid = _param.personalUid,
            senderCustomIcon = _param.senderCustomIcon,
            personIcon = (int)_param.personIcon
        });
    }

    public void OnCloseClick()
    {
        Close();
    }
}
