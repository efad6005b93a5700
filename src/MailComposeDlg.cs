/*
 * Sends a mail by one of three routes chosen from its Parameter, checked in the order alliance,
 * moderator, named recipients. Named recipients are first resolved to uids through
 * ValidateRecipient, and the mail goes out only if every name resolves. Every successful send
 * shows a toast and returns to the previous dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// Writing a mail: to the players named (names separated by ";" or ","), to the whole alliance
/// (allianceId), or as a moderator to one player (modUid). Sending goes through MailAPI.
/// </summary>
public class MailComposeDlg : Dialog
{
    public new class Parameter : DialogParameter
    {
        public List<string> recipents;
        /// <summary>Set for a mail to every member of this alliance.</summary>
        public long allianceId;
        /// <summary>Set for a moderator mail to this player.</summary>
        public long modUid;
    }

    public UILabel titleLabel;
    public UIInput recipientsInput;
    public UIInput contentInput;
    public UIButton sendBtn;

    private Parameter _param;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // With no usable parameter a blank one is used, so allianceId and modUid are 0 and sending
        // goes by typed names.
        _param = orgParam as Parameter ?? new Parameter();
        if (titleLabel != null)
            titleLabel.text = Utils.XLAT(_param.allianceId > 0 ? "mail_uppercase_alliance_mail" : "mail_uppercase_compose");
        if (recipientsInput != null)
            recipientsInput.value = _param.recipents != null ? string.Join(";", _param.recipents.ToArray()) : string.Empty;
        if (contentInput != null)
            contentInput.value = string.Empty;
        if (sendBtn != null)
        {
            // The list is cleared first so reopening the dialog does not attach a second handler.
            sendBtn.onClick.Clear();
            sendBtn.onClick.Add(new EventDelegate(OnSendClicked));
        }
    }

    List<string> Recipients()
    {
        List<string> names = new List<string>();
        string text = recipientsInput != null ? recipientsInput.value : string.Empty;
        // Splits on ";" and ",", drops empty parts and trims each name; for example, "Ann; Bob,,Cy
        // " gives Ann, Bob and Cy.
        foreach (string part in (text ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            if (part.Trim().Length > 0)
                names.Add(part.Trim());
        return names;
    }

    public void OnSendClicked()
    {
        string content = contentInput != null ? contentInput.value : string.Empty;
        // Empty or whitespace-only text is refused before any route is chosen.
        if (string.IsNullOrEmpty(content) || content.Trim().Length == 0)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_mail_content_empty"));
            return;
        }
        if (IllegalWordsUtils.WarningIllegalWords(content))
            return;
        MailAPI api = PlayerData.inst.mail.API;
        // An alliance id takes precedence over a moderator uid, which in turn takes precedence
        // over typed names.
        if (_param.allianceId > 0)
        {
            api.SendAllianceMail(_param.allianceId, content, OnSent);
            return;
        }
        if (_param.modUid > 0)
        {
            api.SendModMail(_param.modUid, content, OnSent);
            return;
        }
        List<string> names = Recipients();
        if (names.Count == 0)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_mail_no_recipient"));
            return;
        }
        // The mail goes to uids: the names are looked up first, and a name nobody has stops the send.
        api.ValidateRecipient(new ArrayList(names), (ok, result) =>
        {
            Hashtable uids = result as Hashtable;
            // A failed lookup or a reply that is not a table ends the send without a message.
            if (!ok || uids == null)
                return;
            ArrayList toUids = new ArrayList();
            foreach (string name in names)
            {
                if (!uids.ContainsKey(name))
                {
                    UIManager.inst.toast.Show(Utils.XLAT("toast_mail_invalid_recipient"));
                    return;
                }
                // Uids are collected in the typed order of the names, each read from the reply
                // under its name.
                toUids.Add(Utils.TryParseLong(uids, name));
            }
            api.SendMail(toUids, content, OnSent);
        });
    }

    void OnSent()
    {
        UIManager.inst.toast.Show(Utils.XLAT("toast_mail_sent"));
        UIManager.inst.BackToPreDlg();
    }

    public void OnBackBtnClicked()
    {
        UIManager.inst.BackToPreDlg();
    }
}
