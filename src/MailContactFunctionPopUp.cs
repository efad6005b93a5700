using UnityEngine;

/// <summary>
/// Menu over a mail sender's portrait: profile, add to contacts, block, and for moderators ban
/// from chat and moderator mail. Each button runs what its opener gave it and closes the menu.
/// </summary>
public class MailContactFunctionPopUp : PopupBase
{
    public UIButton profileBtn;
    public UIButton addContactBtn;
    public UIButton blockBtn;
    public UIButton banSpeakBtn;
    public UIButton modMailBtn;

    public void Initailize(EventDelegate onProfile, EventDelegate onAddContact, EventDelegate onBlock)
    {
        Bind(profileBtn, onProfile);
        Bind(addContactBtn, onAddContact);
        Bind(blockBtn, onBlock);
        // The moderator buttons show only once a listener is added.
        Bind(banSpeakBtn, null);
        Bind(modMailBtn, null);
    }

    public void AddBanSpeakListener(EventDelegate onBan)
    {
        Bind(banSpeakBtn, PlayerData.inst.moderatorInfo.IsModerator ? onBan : null);
    }

    public void AddModMailListener(EventDelegate onModMail)
    {
        Bind(modMailBtn, PlayerData.inst.moderatorInfo.IsModerator ? onModMail : null);
    }

    void Bind(UIButton button, EventDelegate action)
    {
        if (button == null)
            return;
        button.onClick.Clear();
        button.gameObject.SetActive(action != null);
        if (action == null)
            return;
        button.onClick.Add(action);
        button.onClick.Add(new EventDelegate(Close));
    }

    public void OnCloseBtnClicked()
    {
        Close();
    }
}
