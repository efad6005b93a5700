/*
 * Holds one mail as both the raw server Hashtable and typed fields parsed from it. ApplyData must
 * run first: it stores the table in data, copies the string fields (ids, status, flags, names,
 * type, category, sender details) into backing fields, then fires mailUpdated. The title, body,
 * icon and attachment helpers read the stored table again on every call and pick their
 * localization rule by MailType, looking text up through I2 and Utils.XLAT. The read, favorite and
 * attachment setters notify mailUpdated listeners, and the attachment setter also informs the
 * controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;

/// <summary>
/// Mail entry.
/// </summary>
public class AbstractMailEntry
{
    /// <summary>
    /// A "mail_id" that fails to parse in ApplyData leaves mailID at this value, because
    /// long.TryParse writes 0 to its out argument on failure.
    /// </summary>
    public const long InvalidMailID = 0;

    /// <summary>
    /// Listeners run at the end of ApplyData, on every attachment_status set, on a real change of
    /// isFavorite or isRead, and from the content setters of the subclasses.
    /// </summary>
    public Action mailUpdated;

    public MailAPI mailAPI;

    /// <summary>
    /// Display calls MarkMailAsRead on this without a null check, so it must be assigned before an
    /// unread mail is displayed; the attachment_status setter skips it when null.
    /// </summary>
    public MailController controller;

    /// <summary>
    /// This is the nested "data" table inside data, not the top-level "body" entry that HtBody
    /// returns. The getter needs data to be set, so it only works after ApplyData.
    /// </summary>
    public Hashtable body
    {
        get
        {
            return data["data"] as Hashtable;
        }
        set
        {
            data["data"] = value;
        }
    }

    /// <summary>
    /// Holds the whole table passed to ApplyData, and is null until then. Every Hashtable accessor
    /// below indexes it directly.
    /// </summary>
    public Hashtable data { protected set; get; }

    /// <summary>
    /// A null table is ignored and the previous state is kept. A key that is absent or whose value
    /// is not a string leaves its field unchanged, because each value is read with "as string".
    /// Subject, sender, recipient and body are the exceptions: they are always reassigned.
    /// </summary>
    public virtual void ApplyData(Hashtable ht)
    {
        if (ht == null)
            return;

        data = ht;
        string mail_id = ht["mail_id"] as string;

        if (mail_id != null)
        {
            // For example, "12345" gives 12345, while "abc" gives 0, which equals InvalidMailID.
            long.TryParse(mail_id, out _mailID);
        }

        string stat = ht["status"] as string;

        if (stat != null)
        {
            int temp = 0;
            int.TryParse(stat, out temp);
            // "2" becomes (MailStatus)2. An unparsable value becomes 0, because TryParse zeroes
            // temp on failure.
            _status = (MailStatus)temp;
        }

        string attachment_state = ht["attachment_status"] as string;
        if (attachment_state != null)
        {
            int temp = 0;
            int.TryParse(attachment_state, out temp);
            _attachment_status = temp;
        }

        string ctime = ht ["ctime"] as string;

        if (ctime != null)
        {
            // This is the raw server timestamp. The time property converts it through
            // Utils.ServerTime2DateTime only when it is read.
            long.TryParse(ctime, out _time);
        }

        string fromUID = ht ["from_uid"] as string;

        if (fromUID != null)
        {
            long.TryParse(fromUID, out _fromUID);
        }

        string toUID = ht ["uid"] as string;

        if (toUID != null)
        {
            long.TryParse(toUID, out _toUID);
        }



        // If "uid" was never supplied, _toUID keeps -1 on a fresh entry, so the mail counts as
        // shared unless the player's uid is also -1.
        _isShared = _toUID != PlayerData.inst.uid;



        // The same "status" string drives isRead as well: "0" means unread and any other string,
        // such as "1", means read. The backing field is set directly, so no change notification
        // fires here.
        string is_read = ht ["status"] as string;

        if (is_read != null)
        {
            _isRead = is_read == "0" ? false : true;
        }

        string is_fav = ht ["favorite"] as string;

        if (is_fav != null)
        {
            _isFav = is_fav == "0" ? false : true;
        }

        // Missing or non-string "subject" and "from_uname" values set these fields to null rather
        // than keeping the previous text.
        _subject = ht ["subject"] as string;
        _sender = ht ["from_uname"] as string;
        string toName = ht ["to_username"] as string;
        // A missing or empty "to_username" falls back to the current player's own name.
        _recipient = string.IsNullOrEmpty (toName) ? PlayerData.inst.userData.userName : toName;

        string t_type = ht ["type"] as string;

        if (t_type != null)
        {
            int temp = 0;
            int.TryParse (t_type, out temp);
            type = (MailType)temp;
        }

        string tmp_category = ht ["category"] as string;

        if (tmp_category != null)
        {
            int res = 0;
            int.TryParse (tmp_category, out res);
            _category = (MailCategory)res;
        }

        string from_portrait = ht ["from_portrait"] as string;

        if (from_portrait != null)
        {
            _from_portrait = from_portrait;
        }

        string from_icon = ht ["from_icon"] as string;

        if (from_icon != null)
        {
            _from_icon = from_icon;
        }

        string from_lord_title = ht ["from_lord_title"] as string;

        if (from_lord_title != null) {
            // An unparsable title sets _from_lord_title to 0.
            int.TryParse (from_lord_title, out _from_lord_title);
        }

        // Writing through the body setter stores the result back into data["data"]. A "data" value
        // that is not a Hashtable is replaced with null, and bodyLoaded then reads false.
        body = ht ["data"] as Hashtable;

        // Listeners are notified only after every field has been refreshed, so they see a
        // consistent entry.
        if (mailUpdated != null)
        {
            mailUpdated ();
        }
    }

    protected MailStatus _status;

    /// <summary>
    /// Unlike isRead and isFavorite, this setter fires no notification.
    /// </summary>
    public MailStatus status
    {
        set
        {
            _status = value;
        }
        get
        {
            return _status;
        }
    }

    protected MailCategory _category;

    public MailCategory category
    {
        get
        {
            return _category;
        }
    }

    protected string _from_portrait;

    public string from_portrait
    {
        get
        {
            return _from_portrait;
        }
    }

    protected string _from_icon;

    public string from_icon
    {
        get
        {
            return _from_icon;
        }
    }

    protected int _from_lord_title;

    public int from_lord_title {
        get {
            return _from_lord_title;
        }
    }

    protected int _attachment_status;

    public int attachment_status
    {
        // The value is written back into data as an int. If this same table is passed to ApplyData
        // again, the "as string" read yields null and the field keeps this value. This setter
        // notifies on every assignment, even when the value is unchanged.
        set
        {
            _attachment_status = value;
            data ["attachment_status"] = _attachment_status;
            if (mailUpdated != null)
            {
                mailUpdated ();
            }
            if (controller != null) {
                controller.MailGainAttachChanged (this);
            }
        }

        get
        {
            return _attachment_status;
        }
    }

    /// <summary>
    /// Set from "type" in ApplyData. The title, body and portrait helpers branch on it.
    /// </summary>
    public MailType type
    {
        get;
        set;
    }

    /// <summary>
    /// True once ApplyData has stored a Hashtable under "data".
    /// </summary>
    public bool bodyLoaded
    {
        get
        {
            return body != null;
        }
    }

    private bool _isFav;

    public bool isFavorite
    {
        // Listeners are notified only when the value actually changes, so setting true twice fires
        // once.
        set
        {
            if (_isFav != value)
            {
                _isFav = value;
                if (mailUpdated != null)
                {
                    mailUpdated ();
                }
            }
        }
        get
        {
            return _isFav;
        }
    }

    private bool _isRead;

    public bool isRead
    {
        set
        {
            if (_isRead != value)
            {
                _isRead = value;
                if (mailUpdated != null)
                {
                    mailUpdated ();
                }
            }
        }
        get
        {
            return _isRead;
        }
    }

    bool _isShared;

    public bool isShared
    {
        set
        {
            _isShared = value;
        }
        get
        {
            return _isShared;
        }
    }

    protected string _subject;

    public string subject
    {
        set
        {
            _subject = value;
        }

        get
        {
            return _subject;
        }
    }


    /// <summary>
    /// Keeps only the text before the first colon. For example, "Reward:Gold" gives "Reward", and
    /// ":x" gives an empty string.
    /// </summary>
    public string displaySubject
    {
        get{
            if (subject.Contains (":")) {
                return subject.Substring (0, subject.IndexOf (":"));
            } else {
                return subject;
            }
        }
    }

    protected long _mailID;

    public long mailID
    {
        set
        {
            _mailID = value;
        }
        get {
            return _mailID;
        }
    }

    protected long _time;

    /// <summary>
    /// The date is formatted as year/month/day, followed by two spaces and hours:minutes:seconds.
    /// Each part is padded to at least two digits, so month 7 shows as "07", while the year keeps
    /// all of its digits.
    /// </summary>
    public string time
    {
        get
        {
            System.DateTime a = Utils.ServerTime2DateTime(_time);
            return  string.Format("{0}/{1}/{2}  {3}:{4}:{5}",
                a.Year.ToString("00"), a.Month.ToString("00"), a.Day.ToString("00"),
                a.Hour.ToString("00"), a.Minute.ToString("00"), a.Second.ToString("00") );
        }
    }

    public long timeAsInt {
        set {
            _time = value;
        }
        get {
            return _time;
        }
    }

    protected string _sender;

    public string sender
    {
        set
        {
            _sender = value;
        }
        get
        {
            return _sender;
        }
    }

    /// <summary>
    /// The sender and recipient ids start at -1 and keep that value until ApplyData parses them.
    /// </summary>
    protected long _fromUID = -1;

    public long fromUID
    {
        set
        {
            _fromUID = value;
        }
        get
        {
            return _fromUID;
        }
    }

    protected long _toUID = -1;

    public long toUID
    {
        set
        {
            _toUID = value;
        }
        get
        {
            return _toUID;
        }
    }

    protected string _recipient;

    public string recipient
    {
        set
        {
            _recipient = value;
        }
        get
        {
            return _recipient;
        }
    }

    /// <summary>
    /// ApplyData never fills this list; it is only changed through the setter.
    /// </summary>
    protected ArrayList _recipients;

    public ArrayList recipients
    {
        set
        {
            _recipients = value;
        }
        get
        {
            return _recipients;
        }
    }

    /// <summary>
    /// Only unread mail is marked read. It is passed as a one-item list, together with its category
    /// as an int.
    /// </summary>
    public virtual void Display()
    {
        if (!isRead)
        {
            controller.MarkMailAsRead ((int)category, new List<AbstractMailEntry> (){ this }, true, true);
        }
    }

    /// <summary>
    /// Reads the top-level "title" table, which has a "key" and a "params" list. It returns null
    /// when that entry is missing.
    /// </summary>
    public Hashtable HtTitle
    {
        get {
            return data ["title"] as Hashtable;
        }
    }

    public Hashtable HtBody
    {
        get {
            return data ["body"] as Hashtable;
        }
    }

    /// <summary>
    /// Gets the title string.
    /// </summary>
    /// <returns>The title string.</returns>
    public string GetTitleString()
    {
        // For these two types, the title text sits in params[0]["body"], a table keyed by language
        // code. The text is returned as it is, without a localization lookup.
        if (type == MailType.MAIL_TYPE_SYSTEM_NOTICE_MULTI_LANG || type == MailType.MAIL_TYPE_ACCOUNT_MIGRATE) {
            string currentLanguage = QuadaNo.Localization.Instance.CurrentLanguage;
            ArrayList param = HtTitle ["params"] as ArrayList;
            Hashtable hash = param [0] as Hashtable;
            if (hash != null) {
                Hashtable bodyH = hash ["body"] as Hashtable;
                // The current language wins. Otherwise "en" is used, and if neither exists an
                // empty string is returned.
                if (bodyH.ContainsKey (currentLanguage)) {
                    return bodyH [currentLanguage].ToString ();
                } else if (bodyH.ContainsKey ("en")) {
                    return bodyH ["en"].ToString ();
                }
            }
            return string.Empty;
        } else if ( HtTitle != null ) {
            ArrayList param = HtTitle ["params"] as ArrayList;

            string key = string.Empty;

            if (HtTitle != null && HtTitle.ContainsKey ("key") && HtTitle ["key"] != null) {
                key = HtTitle ["key"].ToString ();
            }

            Dictionary<string,string> temp = new Dictionary<string, string> ();

            if (param != null) {
                // Null params are skipped but their indexes are still used. For example, [a, null,
                // b] fills the placeholders "0" and "2" with the localized a and b.
                for (int i = 0; i < param.Count; i++) {
                    if (param [i] != null) {
                        temp.Add (i.ToString (), I2.Loc.ScriptLocalization.Get (param [i].ToString ()));
                    }
                }
            }

            string str = I2.Loc.ScriptLocalization.GetWithPara (key, temp);

            int startIndex = 0;
            // The prefix goes after a leading bracket tag. For example, "[abc]Victory" has "]" at
            // index 4, so the prefix is inserted at 5. If no "]" is found, IndexOf gives -1 and
            // the insert is at 0.
            if (str.StartsWith ("[")) {
                startIndex = str.IndexOf ("]") + 1;
            }
            str = str.Insert (startIndex, GetTitlePrefix ());
            return str;
        } else {
            return string.Empty;
        }
    }

    /// <summary>
    /// Reads the flag from the nested body table. A bool true and the string "True" both match,
    /// because the value is compared as lowercased text. A missing key or any other value gives
    /// false. The IsIn helpers below follow the same pattern, each with its own key.
    /// </summary>
    public bool IsInAbyss() {
        Hashtable data = this.data ["data"] as Hashtable;
        if (data != null && data.ContainsKey ("is_in_abyss")) {
            string isInAbyss = data ["is_in_abyss"].ToString ();
            if (isInAbyss.ToLower () == "true") {
                return true;
            }
        }
        return false;
    }

    public bool IsInAllianceWar() {
        Hashtable data = this.data ["data"] as Hashtable;
        if (data != null && data.ContainsKey ("is_in_alliance_war")) {
            string isInAllianceWar = data ["is_in_alliance_war"].ToString ();
            if (isInAllianceWar.ToLower () == "true") {
                return true;
            }
        }
        return false;
    }

    public bool IsInAnniversary2() {
        Hashtable data = this.data ["data"] as Hashtable;
        if (data != null && data.ContainsKey ("is_in_anniversary_2_war")) {
            string isInAnniversary2War = data ["is_in_anniversary_2_war"].ToString ();
            if (isInAnniversary2War.ToLower () == "true") {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds an ore event description from data["data"]["ac_ore_event_desc"]. It returns an empty
    /// string when the table or its "key" is missing.
    /// </summary>
    public string GetAnn2AllianceWarOreDescription() {
        string targetString = string.Empty;
        Hashtable data = this.data["data"] as Hashtable;
        if (data != null && data.ContainsKey ("ac_ore_event_desc") && data["ac_ore_event_desc"] != null) {
            Hashtable oreDescHash = data["ac_ore_event_desc"] as Hashtable;
            if (oreDescHash != null) {
                string key = string.Empty;
                Dictionary<string,string> paramsHash = new Dictionary<string, string> ();
                if (oreDescHash.ContainsKey ("key") && oreDescHash["key"] != null) {
                    key = oreDescHash ["key"].ToString ();
                }
                if (oreDescHash.ContainsKey ("params") && oreDescHash["params"] != null) {
                    ArrayList param = oreDescHash ["params"] as ArrayList;
                    if (param != null) {
                        for (int i = 0; i < param.Count; i++) {
                            // Unlike the title and body paths, params here are translated with
                            // Utils.XLAT and none of them are skipped.
                            paramsHash.Add (i.ToString(), Utils.XLAT (param[i].ToString ()));
                        }
                    }
                }
                if (!string.IsNullOrEmpty (key)) {
                    targetString = I2.Loc.ScriptLocalization.GetWithPara (key, paramsHash);
                }
            }
        }
        return targetString;
    }

    /// <summary>
    /// The checks for the revenge, attack, defense and gather flags each read their own
    /// "is_magic_tower_*" key from the body table.
    /// </summary>
    public bool IsInMerlinTowerRevenge() {
        Hashtable data = this.data ["data"] as Hashtable;
        if (data != null && data.ContainsKey ("is_magic_tower_revenge")) {
            string magicTowerCanRevenge = data ["is_magic_tower_revenge"].ToString ();
            if (magicTowerCanRevenge.ToLower () == "true") {
                return true;
            }
        }
        return false;
    }

    public bool IsInMerlinTowerAttack() {
        Hashtable data = this.data ["data"] as Hashtable;
        if (data != null && data.ContainsKey ("is_magic_tower_attack")) {
            string magicTowerCanRevenge = data ["is_magic_tower_attack"].ToString ();
            if (magicTowerCanRevenge.ToLower () == "true") {
                return true;
            }
        }
        return false;
    }

    public bool IsInMerlinTowerDefense() {
        Hashtable data = this.data ["data"] as Hashtable;
        if (data != null && data.ContainsKey ("is_magic_tower_defense")) {
            string magicTowerCanRevenge = data ["is_magic_tower_defense"].ToString ();
            if (magicTowerCanRevenge.ToLower () == "true") {
                return true;
            }
        }
        return false;
    }

    public bool IsInMerlinTowerGather() {
        Hashtable data = this.data ["data"] as Hashtable;
        if (data != null && data.ContainsKey ("is_magic_tower_gather")) {
            string magicTowerCanRevenge = data ["is_magic_tower_gather"].ToString ();
            if (magicTowerCanRevenge.ToLower () == "true") {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Only the first match is used, in this order: abyss, anniversary conquest, then alliance war.
    /// The abyss text is returned bare, and the other two are wrapped in parentheses.
    /// </summary>
    public string GetTitlePrefix() {
        if (IsInAbyss ()) {
            return Utils.XLAT ("mail_title_fire_kingdom_victory");
        } else if (IsInAnniversary2 ()) {
            return string.Format ("({0})", Utils.XLAT ("event_kingdom_conquest_lowercase_name"));
        } else if (IsInAllianceWar ()) {
            return string.Format ("({0})", Utils.XLAT ("alliance_warfare_name"));
        }
        return string.Empty;
    }
    /// <summary>
    /// Gets the body string.
    /// </summary>
    /// <returns>The body string.</returns>
    public virtual string GetBodyString()
    {
        // Without a top-level "body" table, an error is logged and an empty string is returned.
        // This check runs before any type-specific branch.
        if (HtBody == null) {
            D.error("mail body is empty.");
            return string.Empty;
        }

        // Uses the same per-language selection as GetTitleString. Here, though, the chosen text is
        // then looked up as a localization key, and an empty key is used when no language matches.
        if (type == MailType.MAIL_TYPE_SYSTEM_VERSION || type == MailType.MAIL_TYPE_SYSTEM_NOTICE_MULTI_LANG
            || type == MailType.MAIL_TYPE_ACCOUNT_MIGRATE)
        {
            string currentLanguage = QuadaNo.Localization.Instance.CurrentLanguage;
            ArrayList param = HtBody ["params"] as ArrayList;
            Hashtable hash = param [0] as Hashtable;
            string key = string.Empty;
            if (hash != null) {
                Hashtable bodyH = hash ["body"] as Hashtable;
                if (bodyH.ContainsKey (currentLanguage)) {
                    key = bodyH [currentLanguage].ToString();
                } else if (bodyH.ContainsKey ("en")) {
                    key = bodyH ["en"].ToString();
                }
            }
            return I2.Loc.ScriptLocalization.Get(key);
        } else if (type == MailType.MAIL_TYPE_ALLIANCE_ACHIEVEMENT_REWARD ||
            type == MailType.MAIL_TYPE_PERSONAL_ACHIEVEMENT_REWARD) {
            ArrayList param = HtBody ["params"] as ArrayList;

            string key = string.Empty;

            if (HtBody != null && HtBody.ContainsKey ("key") && HtBody ["key"] != null) {
                key = HtBody ["key"].ToString ();
            }

            Dictionary<string,string> temp = new Dictionary<string, string> ();
            string str = string.Empty;
            if (param != null) {
                long achievementId = 0;
                // params[0] holds the achievement id, which is parsed into achievementId, and
                // params[1] is passed through unlocalized as placeholder "1". If the achievement
                // or its group is not found, an empty string is returned.
                DatabaseTools.UpdateData (param [0].ToString (), ref achievementId);
                ValhallaAllianceAchievementInfo info = ConfigManager.inst.DB_ValhallaAchievement.Get (achievementId);
                if (info != null) {
                    AllianceAchievementGroupInfo groupInfo = ConfigManager.inst.DB_ValhallaAchievementGroup.Get (info.groupId);
                    if (groupInfo != null) {
                        temp.Add ("0", Utils.XLAT (groupInfo.locName));
                        temp.Add ("1", param [1].ToString());
                        str = I2.Loc.ScriptLocalization.GetWithPara (key, temp);
                    }
                }
            }
            return str;
        } else if (type == MailType.MAIL_TYPE_SYSTEM_USER_SENT_ATTACHMENT) {
            string str = string.Empty;
            if (HtBody != null && HtBody ["content"] != null) {
                str = HtBody ["content"].ToString ();
            }

            return str;
        }

        // The default path matches GetTitleString's key-and-params handling but adds no title
        // prefix.
        ArrayList param1 = HtBody ["params"] as ArrayList;

        string key1 = string.Empty;

        if (HtBody != null && HtBody.ContainsKey ("key") && HtBody ["key"] != null) {
            key1 = HtBody ["key"].ToString ();
        }

        Dictionary<string,string> temp1 = new Dictionary<string, string> ();

        if (param1 != null) {
            for (int i = 0; i < param1.Count; i++) {
                if (param1[i] != null)
                {
                    temp1.Add (i.ToString (), I2.Loc.ScriptLocalization.Get (param1 [i].ToString()));
                }
            }
        }

        string str1 = I2.Loc.ScriptLocalization.GetWithPara (key1, temp1);

        // Scout reports get an extra highlighted notice when
        // data["data"]["default"]["super_defend"] parses as true. bool.TryParse accepts "true" in
        // any letter case.
        if (type == MailType.MAIL_TYPE_PVP_SCOUT_REPORT) {
            bool isInSSMega = false;
            Hashtable hash = data ["data"] as Hashtable;
            if (hash != null) {
                Hashtable defaultHash = hash ["default"] as Hashtable;
                if (defaultHash != null && defaultHash.ContainsKey ("super_defend")) {
                    bool.TryParse (defaultHash ["super_defend"].ToString (), out isInSSMega);
                }
            }
            if (isInSSMega) {
                // The notice is wrapped in an NGUI colour tag, which is closed by "[-]".
                str1 += string.Format ("[fff242]{0}[-]", Utils.XLAT ("march_mega_defense_in_progress_name"));
            }
        }

        return str1;
    }

    /// <summary>
    /// Gets the potrait path.
    /// </summary>
    /// <returns>The potrait path.</returns>
    public string GetPotraitPath()
    {
        // Checked in order: the moderator category for a player who is not a moderator, then
        // normal player mail, then the anniversary flag, then the generic per-type icon.
        if (category == MailCategory.Mod && !PlayerData.inst.moderatorInfo.IsModerator) {
            return "Texture/Mail/icon_mail_mod";
        } else if (type == MailType.MAIL_TYPE_NORMAL) {
            return "Texture/Hero/Portrait_Icon/player_portrait_icon_" + from_portrait;
        } else if (IsInAnniversary2()) {
            return "Texture/Mail/mail_festival_0_888";
        } else {
            // The icon name uses the numeric value of the type. For example, a type whose value is
            // 5 gives "Texture/Mail/icon_mail_5".
            return "Texture/Mail/icon_mail_" + (int)type;
        }
    }

    /// <summary>
    /// Only normal player mail has a custom sender icon. Every other type returns null.
    /// </summary>
    public string GetCoustomIcon() {
        if (type == MailType.MAIL_TYPE_NORMAL) {
            return from_icon;
        }
        return null;
    }

    /// <summary>
    /// This uses the same gating as GetPotraitPath: a lord title is shown only for normal mail, and
    /// never for moderator mail seen by a player who is not a moderator.
    /// </summary>
    public int GetLordTitle() {
        if (category == MailCategory.Mod && !PlayerData.inst.moderatorInfo.IsModerator) {
            return 0;
        } else if (type == MailType.MAIL_TYPE_NORMAL) {
            return from_lord_title;
        }
        return 0;
    }

    /// <summary>
    /// Gets the background path.
    /// </summary>
    /// <returns>The background path.</returns>
    public string GetBackGroundPath()
    {
        // Built from from_portrait whatever the mail type is.
        return "Texture/Mail/icon_background_" + from_portrait;
    }

    public override string ToString ()
    {
        // The raw data table is serialized to JSON in full, so the output can be long.
        return string.Format ("[AbstractMailView status={0}, recipient={1}, sender={2}, subject={3}, mailID={4}, isRead={5}, isFav={6}, data={7}, type={8}]",
            status, recipient, sender, subject, mailID, isRead, _isFav, Utils.Object2Json(data), type.ToString ());
    }

    public int AttachmentExpirationTime {
        get {
            int time = 0;
            // A value that cannot be parsed gives 0, which makes the time left negative.
            int.TryParse (data ["attachment_expiration_time"].ToString (), out time);
            return time;
        }
    }

    public int AttachmentExpirationLeftTime {
        get {
            // For example, expiry 1000 and server time 900 leave 100. At server time 1100 the
            // result is -100.
            return AttachmentExpirationTime - NetServerTime.inst.ServerTimestamp;
        }
    }

    public virtual bool CanReceiveAttachment() {
        Hashtable attachments = data ["attachment"] as Hashtable;
        // All four conditions must hold: a non-empty "attachment" table, time still left before
        // expiry, and a status of NotReceived.
        return attachments != null && attachments.Count > 0 && AttachmentExpirationLeftTime > 0 && attachment_status == (int)Mail.ATTACHMENT_STATUS.NotReceived;
    }

    /// <summary>
    /// True unless the top-level body sets "only_for_lang" to a code other than the current
    /// language.
    /// </summary>
    public bool LanguageMatch() {
        bool isMatch = true;
        Hashtable bodyHashtable = data ["body"] as Hashtable;
        if (bodyHashtable != null && bodyHashtable.ContainsKey("only_for_lang")) {
            isMatch = bodyHashtable["only_for_lang"].ToString () == QuadaNo.Localization.Instance.CurrentLanguage;
        }
        return isMatch;
    }
}
