using System.Collections;
using System.Collections.Generic;

/// <summary>A store of mails kept on the device (ClientMailStorage keeps them in SQLite).</summary>
public interface IMailStorage
{
    void Initialize();
    AbstractMailEntry StoreMail(Hashtable mail);
    void StoreMail(AbstractMailEntry mailEntry);
    void UpdateMailEntry(AbstractMailEntry mail);
    List<AbstractMailEntry> GetMailList(MailQueryArg arguments);
    AbstractMailEntry RetrieveMail(long mailId);
    void DeleteMail(long mailId);
    HashSet<string> InteractedUsernames();
    void AddInteractedUsername(string name);
    int GetLastMailTime();
    void UpdateLastMailTime(long time);
    int GetUnreadCount();
}
