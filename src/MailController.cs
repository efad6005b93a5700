using System;
using System.Collections;
using System.Collections.Generic;
using UI;

/// <summary>
/// The player's mail (PlayerData.mail): one MailList per category, filled from the mail records
/// the server sends (list pages and pushed mails arrive as Events), the actions on selected mails
/// (read, favourite, delete, collect attachments) through MailAPI, and opening the compose screen.
/// </summary>
public class MailController
{
    const string COMPOSE_DLG = "Mail/MailComposeDlg";

    /// <summary>Types whose mails are SystemMessage entries; NORMAL is a PlayerMessage, the rest WarMessage.</summary>
    static readonly HashSet<MailType> SystemTypes = new HashSet<MailType>
    {
        MailType.MAIL_TYPE_SYSTEM_NOTICE, MailType.MAIL_TYPE_SYSTEM_NOTICE_MULTI_LANG, MailType.MAIL_TYPE_SYSTEM_VERSION,
        MailType.MAIL_TYPE_ACCOUNT_MIGRATE, MailType.MAIL_TYPE_SYSTEM_RECOMMEND_ALLIANCE, MailType.MAIL_TYPE_SYSTEM_ABYSS_RESULT_NOTICE,
        MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_START, MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_END, MailType.MAIL_TYPE_SYSTEM_ANNIVERSARY_KINGS_START,
        MailType.MAIL_TYPE_SYSTEM_INTEGRAL_REWARD, MailType.MAIL_TYPE_SYSTEM_MAGIC_HEALED, MailType.MAIL_TYPE_SYSTEM_USE_MAGIC_HEAL,
        MailType.MAIL_TYPE_PERSONAL_ACHIEVEMENT_REWARD, MailType.MAIL_TYPE_WONDER_ADD_TROOPS_STATIONED,
        MailType.MAIL_TYPE_WONDER_ADD_TROOPS_THRONE_LOST, MailType.MAIL_TYPE_WORLD_BOSS_START, MailType.MAIL_TYPE_SYSTEM_USER_SENT_ATTACHMENT,
    };

    private readonly Dictionary<MailCategory, MailList> _lists = new Dictionary<MailCategory, MailList>();

    public MailAPI API { get; private set; }

    /// <summary>The mails kept on the device (SQLite under persistentDataPath), written as they come, change and go.</summary>
    public IMailStorage Storage { get; private set; }

    /// <summary>The open mail screen, told when the current list changes.</summary>
    public MailMainDlg mailPanel;

    /// <summary>Unread mails of all categories (favourites aside), as last counted.</summary>
    public long TotalUnreadCount { get; private set; }

    public MailController(MailAPI api)
    {
        API = api;
        api.parent = this;
        foreach (MailCategory category in Enum.GetValues(typeof(MailCategory)))
        {
            _lists[category] = new MailList(this, category);
        }
    }

    /// <summary>Starts taking mail records and asks the server for the unread counts.</summary>
    public void Init()
    {
        API.Initialize();
        Storage = new ClientMailStorage();
        Storage.Initialize();
        Events events = GameEngine.Instance.events;
        events.onReceiveMail -= OnReceiveMail;
        events.onReceiveFavMail -= OnReceiveFavMail;
        events.onUpdateMail -= OnUpdateMail;
        events.onReceiveMail += OnReceiveMail;
        events.onReceiveFavMail += OnReceiveFavMail;
        events.onUpdateMail += OnUpdateMail;
        foreach (MailList list in _lists.Values)
            list.Clear();
        API.GetUnreadCount(OnUnreadCount);
    }

    public MailList GetMailListOfType(MailCategory category)
    {
        return _lists[category];
    }

    /// <summary>Shows a category in the mail screen (which loads its first page when none is loaded).</summary>
    public void SetCurrentList(MailCategory category)
    {
        if (mailPanel != null)
            mailPanel.SetMailList(GetMailListOfType(category));
    }

    /// <summary>Counts the unread mails again.</summary>
    public void UpdateUnReadCount()
    {
        long total = 0;
        foreach (MailList list in _lists.Values)
            if (list.MailCategory != MailCategory.Favorite)
                total += list.GetUnreadedCount();
        TotalUnreadCount = total;
    }

    /// <summary>Marks the mails read here and, when asked, on the server; updateCount recounts the badges.</summary>
    public void MarkMailAsRead(int category, List<AbstractMailEntry> mails, bool tellServer, bool updateCount)
    {
        List<long> ids = new List<long>();
        foreach (AbstractMailEntry mail in mails)
        {
            if (mail.isRead)
                continue;
            mail.isRead = true;
            mail.status = MailStatus.Read;
            Keep(mail);
            ids.Add(mail.mailID);
            MailList list = ListOf(mail);
            if (list.ServerUnreadCount > 0)
                list.ServerUnreadCount--;
        }
        if (tellServer && ids.Count > 0)
            API.TagRead(category, ids);
        if (updateCount)
            UpdateUnReadCount();
    }

    /// <summary>Collects the attachments of those mails that still have some to collect.</summary>
    public void BatchGainAttachments(int category, List<AbstractMailEntry> mails)
    {
        List<AbstractMailEntry> collectable = mails.FindAll(m => m.CanReceiveAttachment());
        if (collectable.Count == 0)
            return;
        ArrayList ids = new ArrayList();
        foreach (AbstractMailEntry mail in collectable)
            ids.Add(mail.mailID);
        API.BatchGainAttachments(category, ids, (ret, data) =>
        {
            if (!ret)
                return;
            foreach (AbstractMailEntry mail in collectable)
                mail.attachment_status = (int)Mail.ATTACHMENT_STATUS.Received;
        });
    }

    /// <summary>Tags the mails as favourites (or untags them), keeping the favourites list in step.</summary>
    public void MarkFavToMails(List<AbstractMailEntry> mails, bool favorite, int category, Action callback)
    {
        if (mails.Count == 0)
            return;
        Action done = () =>
        {
            MailList favorites = GetMailListOfType(MailCategory.Favorite);
            foreach (AbstractMailEntry mail in mails)
            {
                mail.isFavorite = favorite;
                Keep(mail);
                if (favorite)
                    favorites.Add(mail, false);
                else
                    favorites.Remove(favorites.Get(mail.mailID) ?? mail);
            }
            if (callback != null)
                callback();
        };
        if (favorite)
        {
            Dictionary<long, bool> tags = new Dictionary<long, bool>();
            foreach (AbstractMailEntry mail in mails)
                tags[mail.mailID] = true;
            API.TagFavorite(tags, category, done);
        }
        else
        {
            API.BatchUnTagFavorite(mails, done);
        }
    }

    /// <summary>
    /// Deletes the mails, except those with attachments still to collect; the callback is told
    /// whether some mails were kept for that reason.
    /// </summary>
    public void DeleteMailList(int category, List<AbstractMailEntry> mails, Action<bool> callback)
    {
        List<AbstractMailEntry> deletable = mails.FindAll(m => !m.CanReceiveAttachment());
        bool keptSome = deletable.Count < mails.Count;
        List<long> ids = deletable.ConvertAll(m => m.mailID);
        API.DeleteMail(category, ids, () =>
        {
            foreach (AbstractMailEntry mail in deletable)
            {
                Storage.DeleteMail(mail.mailID);
                foreach (MailList list in _lists.Values)
                {
                    AbstractMailEntry loaded = list.Get(mail.mailID);
                    if (loaded != null)
                        list.Remove(loaded);
                }
            }
            UpdateUnReadCount();
            if (callback != null)
                callback(keptSome);
        });
    }

    /// <summary>Drops a category's loaded mails here only (the moderator state changed).</summary>
    public void DeleteMailsByCategoryLocal(MailCategory category)
    {
        MailList list = GetMailListOfType(category);
        foreach (AbstractMailEntry mail in list.GetMail())
            list.Remove(mail);
        list.Clear();
        UpdateUnReadCount();
    }

    /// <summary>A mail's attachments were collected or changed: its list's watchers are told.</summary>
    public void MailGainAttachChanged(AbstractMailEntry mail)
    {
        Keep(mail);
        foreach (MailList list in _lists.Values)
            if (list.Get(mail.mailID) != null)
                list.NotifyUpdate(mail);
    }

    /// <summary>Opens the compose screen addressed to the players named.</summary>
    public void ComposeMail(List<string> recipients)
    {
        UIManager.inst.OpenDlg(COMPOSE_DLG, new MailComposeDlg.Parameter { recipents = recipients }, true, true, true);
    }

    /// <summary>Opens the compose screen for a moderator mail to one player.</summary>
    public void SendModMail(long toUid, List<string> recipients)
    {
        UIManager.inst.OpenDlg(COMPOSE_DLG, new MailComposeDlg.Parameter { recipents = recipients, modUid = toUid }, true, true, true);
    }

    /// <summary>Opens the compose screen for a mail to the whole alliance (its members named).</summary>
    public void SendAllianceMail(long allianceId, List<string> members)
    {
        UIManager.inst.OpenDlg(COMPOSE_DLG, new MailComposeDlg.Parameter { recipents = members, allianceId = allianceId }, true, true, true);
    }

    /// <summary>
    /// Opens a report someone shared in chat (kind 0 war, 1 scout, 2 magic report: the server
    /// tells the report's type with it).
    /// </summary>
    public void GetSharedMail(long ownerUid, long mailId, int kind)
    {
        API.GetSharedMail(ownerUid, mailId, record =>
        {
            if (record == null)
                return;
            AbstractMailEntry mail = CreateEntry(record);
            mail.isShared = true;
            mail.Display();
        });
    }

    /// <summary>The entry class a mail record needs, by its type, filled from the record.</summary>
    public AbstractMailEntry CreateEntry(Hashtable record)
    {
        int type;
        int.TryParse(Convert.ToString(record["type"]), out type);
        AbstractMailEntry mail;
        if ((MailType)type == MailType.MAIL_TYPE_NORMAL)
            mail = new PlayerMessage();
        else if (SystemTypes.Contains((MailType)type))
            mail = new SystemMessage();
        else
            mail = new WarMessage();
        mail.controller = this;
        mail.mailAPI = API;
        mail.ApplyData(record);
        return mail;
    }

    /// <summary>Writes the mail to the device store: a new row, or the stored row brought up to date.</summary>
    void Keep(AbstractMailEntry mail)
    {
        if (Storage == null || mail.isShared)
            return;
        if (Storage.RetrieveMail(mail.mailID) == null)
            Storage.StoreMail(mail);
        else
            Storage.UpdateMailEntry(mail);
    }

    MailList ListOf(AbstractMailEntry mail)
    {
        MailList list;
        return _lists.TryGetValue(mail.category, out list) ? list : _lists[MailCategory.Message];
    }

    void OnReceiveMail(Hashtable record, bool fromList)
    {
        if (record == null)
            return;
        AbstractMailEntry mail = CreateEntry(record);
        Keep(mail);
        ListOf(mail).Add(mail, fromList);
        if (!fromList)
            UpdateUnReadCount();
    }

    void OnReceiveFavMail(Hashtable record, bool fromList)
    {
        if (record == null)
            return;
        AbstractMailEntry mail = CreateEntry(record);
        mail.isFavorite = true;
        Keep(mail);
        GetMailListOfType(MailCategory.Favorite).Add(mail, fromList);
    }

    /// <summary>A changed mail is updated where it is loaded; a mail not loaded yet is taken as new.</summary>
    void OnUpdateMail(Hashtable record)
    {
        if (record == null)
            return;
        long mailId = Utils.TryParseLong(record, "mail_id");
        bool found = false;
        foreach (MailList list in _lists.Values)
        {
            AbstractMailEntry mail = list.Get(mailId);
            if (mail == null)
                continue;
            mail.ApplyData(record);
            Keep(mail);
            list.NotifyUpdate(mail);
            found = true;
        }
        if (!found)
            OnReceiveMail(record, false);
    }

    /// <summary>Unread counts by category number ("0", "1", ...) as the server sends them.</summary>
    void OnUnreadCount(Hashtable counts)
    {
        if (counts == null)
            return;
        foreach (MailList list in _lists.Values)
        {
            string key = ((int)list.MailCategory).ToString();
            if (counts.ContainsKey(key))
                list.ServerUnreadCount = Utils.TryParseLong(counts, key);
        }
        UpdateUnReadCount();
    }
}
