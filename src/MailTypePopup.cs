using UI;
using UnityEngine;

/// <summary>
/// Shown instead of the compose screen when a moderator writes a new mail from the mail screen:
/// the moderator picks the kind of mail to write. A normal mail opens the compose screen as it
/// opens for every player; a moderator mail is written from a received mail, where its sender is
/// known.
/// </summary>
public class MailTypePopup : Popup
{
    public UILabel titleLabel;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        titleLabel.text = Utils.XLAT("mail_uppercase_compose");
    }

    public void OnNormalMailClicked()
    {
        UIManager.inst.ClosePopup(ID);
        UIManager.inst.OpenDlg("Mail/MailComposeDlg", null, true, true, true);
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
