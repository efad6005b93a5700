/*
 * Shows one player conversation and keeps it in step with the mail. OnOpen subscribes Refresh to
 * the mail's mailUpdated event and OnClose removes it. Every Refresh destroys all rows and
 * rebuilds them from the mail's entries. A reply goes to the other party, whose uid depends on who
 * sent the mail.
 */
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// A conversation with another player: the messages of a player mail, one MailEntryView row
/// each, and a reply box that sends the answer to the other player.
/// </summary>
public class MailHistrotyDlg : Dialog
{
    public new class Parameter : DialogParameter
    {
        public PlayerMessage mail;
        public long focusMailID;
        public MailCategory mailCategory;
    }

    public UILabel titleLabel;
    public UIScrollView scrollView;
    public UITable table;
    public MailEntryView entryTemplate;
    public UIInput replyInput;

    private Parameter _param;
    private readonly List<MailEntryView> _rows = new List<MailEntryView>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
        if (_param != null && _param.mail != null)
            _param.mail.mailUpdated += Refresh;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Refresh();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        if (_param != null && _param.mail != null)
            _param.mail.mailUpdated -= Refresh;
        ClearRows();
    }

    /// <summary>The other player of the conversation.</summary>
    string OtherName()
    {
        PlayerMessage mail = _param.mail;
        // If the player sent the mail, the other party is its recipient; otherwise it is the
        // sender.
        return mail.fromUID == PlayerData.inst.uid ? mail.recipient : mail.sender;
    }

    void Refresh()
    {
        ClearRows();
        // Until the body is loaded the rows stay cleared and the title untouched. Refresh runs
        // again on every mailUpdated.
        if (_param == null || _param.mail == null || !_param.mail.bodyLoaded)
            return;
        if (titleLabel != null)
            titleLabel.text = OtherName();
        if (entryTemplate == null || table == null)
            return;
        entryTemplate.gameObject.SetActive(false);
        // One clone of the hidden template under the table per entry, in the order
        // GetPlayerMessageEntries returns them.
        foreach (PlayerMessageEntry entry in _param.mail.GetPlayerMessageEntries())
        {
            GameObject go = Utils.DuplicateGOB(entryTemplate.gameObject, table.transform);
            MailEntryView row = go.GetComponent<MailEntryView>();
            row.UpdateUI(entry);
            _rows.Add(row);
        }
        table.Reposition();
        if (scrollView != null)
            scrollView.ResetPosition();
    }

    void ClearRows()
    {
        foreach (MailEntryView row in _rows)
            if (row != null)
                Destroy(row.gameObject);
        _rows.Clear();
    }

    /// <summary>Sends the reply box's text to the other player.</summary>
    public void OnSendClicked()
    {
        string content = replyInput != null ? replyInput.value : string.Empty;
        // An empty or whitespace-only reply, or a dialog without a mail, is ignored without a
        // toast.
        if (_param == null || _param.mail == null || string.IsNullOrEmpty(content) || content.Trim().Length == 0)
            return;
        if (IllegalWordsUtils.WarningIllegalWords(content))
            return;
        PlayerMessage mail = _param.mail;
        // A mail the player sent names its recipient in "to_uid".
        long otherUid = mail.fromUID == PlayerData.inst.uid ? Utils.TryParseLong(mail.data, "to_uid") : mail.fromUID;
        PlayerData.inst.mail.API.SendMail(new ArrayList { otherUid }, content, () =>
        {
            if (replyInput != null)
                replyInput.value = string.Empty;
        });
    }

    public void OnBackBtnClicked()
    {
        UIManager.inst.BackToPreDlg();
    }
}
