using System;
using UnityEngine;

/// <summary>
/// One row of the mail list: sender, subject, time and marks (unread, favourite, attachment).
/// Tapping the row opens the mail; the check box selects it for the editor bar (EditorClick).
/// </summary>
public class MailListRender : MonoBehaviour
{
    public UILabel senderLabel;
    public UILabel subjectLabel;
    public UILabel timeLabel;
    public UITexture portrait;
    public GameObject unreadMark;
    public GameObject favoriteMark;
    public GameObject attachmentMark;
    public GameObject selectedMark;

    public MailController controller;
    public MailRenderData data;
    public Action<MailRenderData> EditorClick;

    private AbstractMailEntry _mail;

    public AbstractMailEntry mail
    {
        get { return _mail; }
    }

    public bool Selected
    {
        get { return data != null && data.isSelected; }
        set
        {
            if (data != null)
                data.isSelected = value;
            if (selectedMark != null)
                selectedMark.SetActive(value);
        }
    }

    public void SetMailEntry(AbstractMailEntry entry)
    {
        if (_mail != null)
            _mail.mailUpdated -= Refresh;
        _mail = entry;
        if (_mail != null)
            _mail.mailUpdated += Refresh;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        Refresh();
    }

    /// <summary>Shows the mail's current state.</summary>
    public void Refresh()
    {
        if (_mail == null)
            return;
        if (senderLabel != null)
            senderLabel.text = IllegalWordsUtils.Filter(_mail.sender ?? string.Empty);
        if (subjectLabel != null)
            subjectLabel.text = _mail.GetTitleString();
        if (timeLabel != null)
            timeLabel.text = Utils.FormatTimeForMail(_mail.timeAsInt);
        if (portrait != null)
            Utils.SetPortrait(portrait, _mail.GetPotraitPath());
        Utils.SetActive(unreadMark, !_mail.isRead);
        Utils.SetActive(favoriteMark, _mail.isFavorite);
        Utils.SetActive(attachmentMark, _mail.CanReceiveAttachment());
        Utils.SetActive(selectedMark, Selected);
    }

    /// <summary>Row tapped: opens the mail.</summary>
    public void OnClick()
    {
        if (_mail != null)
            _mail.Display();
    }

    /// <summary>Check box tapped: selects or unselects the row.</summary>
    public void OnEditorClick()
    {
        Selected = !Selected;
        if (EditorClick != null && data != null)
            EditorClick(data);
    }

    void OnDestroy()
    {
        if (_mail != null)
            _mail.mailUpdated -= Refresh;
    }
}
