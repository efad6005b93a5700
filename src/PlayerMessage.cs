/*
 * Player-to-player mail whose body "params" list holds one table per message.
 * GetPlayerMessageEntries turns that list into PlayerMessageEntry objects. For the player's own
 * messages, the sender portrait, icon and lord title come from live player data; for other
 * messages they come from the mail's sender fields. ApplyData drops any cached entry list,
 * AddMessageEntries appends an entry locally and notifies listeners, and Display opens the history
 * dialog before the base class marks the mail read.
 */
using System.Collections.Generic;
using System.Collections;
using UI;

public class PlayerMessage : AbstractMailEntry
{
    public string content
    {
        get
        {
            if (body == null)
            {
                return "Loading...";
            }
            return body["text"] as string;
        }
        set
        {
            if (!body.ContainsKey("text"))
            {
                body.Add("text", string.Empty);
            }
            body["text"] = value;
            if (mailUpdated != null)
            {
                mailUpdated();
            }
        }
    }

    public override void ApplyData(Hashtable ht)
    {
        base.ApplyData(ht);
        if (playerMessageEntries != null)
        {
            playerMessageEntries.Clear();
            playerMessageEntries = null;
        }
    }

    /// <summary>
    /// GetPlayerMessageEntries always replaces this with a fresh list built from the body. Entries
    /// appended through AddMessageEntries therefore last only until the next call to it.
    /// </summary>
    List<PlayerMessageEntry> playerMessageEntries;

    public List<PlayerMessageEntry> GetPlayerMessageEntries()
    {
        playerMessageEntries = new List<PlayerMessageEntry>();
        ArrayList a = HtBody["params"] as ArrayList;
        for (int i = 0; i < a.Count; i++)
        {
            Hashtable ho = a[i] as Hashtable;
            PlayerMessageEntry e = new PlayerMessageEntry();
            // Each message table uses short keys: "t" for time, "g" for sent to all, "c" for
            // content, "u" for sender uid and "b" for blocked. A missing "g" or "b" means false.
            e.time = Utils.TryParseLong(ho, "t");
            e.sendToAll = ho.ContainsKey("g") ? bool.Parse(ho["g"].ToString()) : false;
            e.content = ho["c"].ToString();
            e.fromUID = Utils.TryParseLong(ho, "u");
            e.fromPortrait = (e.fromUID == PlayerData.inst.uid ? PlayerData.inst.userData.portrait.ToString() : from_portrait);
            e.fromIcon = e.fromUID == PlayerData.inst.uid ? PlayerData.inst.userData.Icon : from_icon;
            e.fromLordTitleId = e.fromUID == PlayerData.inst.uid ? PlayerData.inst.userData.LordTitle : from_lord_title;
            e.blocked = ho.ContainsKey("b") ? bool.Parse(ho["b"].ToString()) : false;
            playerMessageEntries.Add(e);
        }
        return playerMessageEntries;
    }

    public void GetPreMessage()
    {
    }

    public void AddMessageEntries(PlayerMessageEntry entry)
    {
        if (playerMessageEntries == null)
        {
            playerMessageEntries = new List<PlayerMessageEntry>();
        }
        playerMessageEntries.Add(entry);
        if (mailUpdated != null)
        {
            mailUpdated();
        }
    }

    public override string GetBodyString()
    {
        // Returns the last message's Content, so a blocked final message shows the blocked notice
        // instead of its text. The entry list is rebuilt on each of the two calls.
        return GetPlayerMessageEntries()[GetPlayerMessageEntries().Count - 1].Content;
    }

    public override string ToString()
    {
        return base.ToString() + "content=" + content;
    }

    public override void Display()
    {
        // The dialog opens focused on this mail's id and category. After that, the base Display
        // marks the mail read.
        UIManager.inst.OpenDlg("Mail/MailHistroryDlg", new MailHistrotyDlg.Parameter() { mail = this, focusMailID = mailID, mailCategory = category }, true, true, true);
        base.Display();
    }
}
public class PlayerMessageEntry
{
    public long time;
    public string content;
    public long fromUID;
    public string fromPortrait;
    public string fromIcon;
    public long fromLordTitleId;
    public bool sendToAll;
    public bool blocked;

    public string blockedKey = "mail_blocked_send_mail_fail_notice";

    /// <summary>
    /// A blocked message shows the localized notice named by blockedKey instead of its own text.
    /// </summary>
    public string Content
    {
        get
        {
            if (blocked)
            {
                return Utils.XLAT(blockedKey);
            }
            return content;
        }
    }
}
