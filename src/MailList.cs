using System;
using System.Collections.Generic;

/// <summary>
/// The loaded mails of one category, newest first. Pages come from the server (Mail:getList, or
/// the favourites list) through MailAPI and MailController; LowerMailId is the paging cursor.
/// </summary>
public class MailList
{
    private readonly List<AbstractMailEntry> _mails = new List<AbstractMailEntry>();
    private MailController _controller;

    public MailCategory MailCategory { get; private set; }

    /// <summary>Id of the oldest mail the server has sent so far (0 before the first page).</summary>
    public long LowerMailId;

    /// <summary>Unread count the server reported for the category, counted on as mails come, are read or go.</summary>
    public long ServerUnreadCount;

    /// <summary>Whether a page has been asked for since the list was made or cleared.</summary>
    public bool Loaded { get; private set; }

    /// <summary>A mail was added: the mail, and whether it came with a loaded page (else it is new).</summary>
    public event Action<AbstractMailEntry, bool> mailAdded;
    public event Action<AbstractMailEntry> mailRemoved;
    public event Action<AbstractMailEntry> mailUpdate;

    public MailList(MailController controller, MailCategory category)
    {
        _controller = controller;
        MailCategory = category;
    }

    /// <summary>Gets the list ready for showing: loads its first page unless one is loaded, then calls onReady.</summary>
    public void Init(Action onReady)
    {
        if (Loaded)
        {
            if (onReady != null)
                onReady();
            return;
        }
        GetMoreMail(onReady, true, true);
    }

    public int LoadedCount
    {
        get { return _mails.Count; }
    }

    /// <summary>The loaded mails, newest first (a copy).</summary>
    public List<AbstractMailEntry> GetMail()
    {
        return new List<AbstractMailEntry>(_mails);
    }

    public AbstractMailEntry Get(long mailId)
    {
        return _mails.Find(m => m.mailID == mailId);
    }

    /// <summary>Unread mails of the category: the server's count, kept up to date as mails come, are read or go.</summary>
    public long GetUnreadedCount()
    {
        long loadedUnread = 0;
        foreach (AbstractMailEntry mail in _mails)
            if (!mail.isRead)
                loadedUnread++;
        return Math.Max(ServerUnreadCount, loadedUnread);
    }

    /// <summary>Adds the mail, or takes it in place of the loaded one with the same id.</summary>
    public void Add(AbstractMailEntry mail, bool fromLoad)
    {
        int index = _mails.FindIndex(m => m.mailID == mail.mailID);
        if (index >= 0)
            _mails[index] = mail;
        else
            _mails.Add(mail);
        _mails.Sort((a, b) => b.timeAsInt != a.timeAsInt ? b.timeAsInt.CompareTo(a.timeAsInt) : b.mailID.CompareTo(a.mailID));
        if (!fromLoad && !mail.isRead)
            ServerUnreadCount++;
        if (mailAdded != null)
            mailAdded(mail, fromLoad);
    }

    public void Remove(AbstractMailEntry mail)
    {
        if (!_mails.Remove(mail))
            return;
        if (!mail.isRead && ServerUnreadCount > 0)
            ServerUnreadCount--;
        if (mailRemoved != null)
            mailRemoved(mail);
    }

    /// <summary>Tells the list's watchers that one of its mails changed.</summary>
    public void NotifyUpdate(AbstractMailEntry mail)
    {
        if (mailUpdate != null)
            mailUpdate(mail);
    }

    public void Clear()
    {
        _mails.Clear();
        LowerMailId = 0;
        Loaded = false;
    }

    /// <summary>
    /// Asks the server for the next page (after LowerMailId), or for the first page again when
    /// reload is set (the loaded mails are dropped first); callback runs when the page is in.
    /// </summary>
    public void GetMoreMail(Action callback = null, bool reload = false, bool blockScreen = true)
    {
        if (reload)
        {
            _mails.Clear();
            LowerMailId = 0;
        }
        Loaded = true;
        if (MailCategory == MailCategory.Favorite)
            _controller.API.GetFavList(LowerMailId, callback, blockScreen);
        else
            _controller.API.GetList(LowerMailId, (int)MailCategory, callback, blockScreen);
    }
}
