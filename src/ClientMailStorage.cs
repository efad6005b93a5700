/*
 * Keeps mail on the device in a SQLite file. Initialize opens "mail.db", derives a per-player mail
 * table name and its creation SQL from game config, and creates the mail, users and lastMailTime
 * tables; it must run before any other call, since all of them use db. Each mail is stored as
 * indexed columns used for filtering plus its whole data as JSON. A row is read back by creating
 * the entry subclass for its type and applying the parsed JSON. GenerateQuery turns a MailQueryArg
 * into a SELECT, and senders of stored mail are kept in the users table.
 */
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class ClientMailStorage : IMailStorage
{
    private const string mailDb = "mail.db";
    private const string interactedUsersTableName = "users";
    private const string lastMailTimeTable = "lastMailTime";

    private const string idKey = "id";
    private const string timeKey = "time";
    private const string typeKey = "type";
    private const string jsonKey = "json";
    private const string readKey = "read";
    private const string favKey = "fav";
    private const string fromUIDKey = "fromUID";
    private const string toUIDKey = "toUID";
    private const string subjectKey = "subject";
    private const string mailStatusKey = "status";

    private const string MAIL_VERSION_CONFIG_KEY = "mail_version";
    private const string MAIL_INIT_SQL_CONFIG_KEY = "mail_init_sql";

    private SqliteDatabase db;
    /// <summary>
    /// Holds the CREATE statement for the mail table; ConfigVersion sets it from config or from a
    /// default.
    /// </summary>
    private string initSQL;

    /// <summary>
    /// ConfigVersion turns this into "mail" followed by the table version and the player's uid,
    /// giving each player and version its own table; version "1" and uid 123 give "mail1123".
    /// </summary>
    private string mailTableName = "mail";

    public ClientMailStorage()
    {

    }

    public AbstractMailEntry StoreMail(System.Collections.Hashtable mail)
    {
        // The mail's "type" value picks the entry subclass, and ApplyData then fills it from the
        // whole hashtable.
        AbstractMailEntry mailEntry = GetMailForType((int)Utils.TryParseLong(mail, typeKey));

        mailEntry.ApplyData(mail);

        ExecuteStoreMailQuery(mailEntry, true);

        // Only senders other than the player are recorded, so the player's own mail and mail with
        // no sender add nothing.
        if (!string.IsNullOrEmpty(mailEntry.sender) && mailEntry.sender != PlayerData.inst.userData.userName)
        {
            // Store last interacted user's name in list
            AddInteractedUsername(mailEntry.sender);
        }

        return mailEntry;
    }

    public void StoreMail(AbstractMailEntry mailEntry)
    {
        ExecuteStoreMailQuery(mailEntry, true);
    }

    public void Initialize()
    {
        db = new SqliteDatabase(mailDb);

        // Must come before InitializeDatabase, which creates the table under the name and SQL that
        // ConfigVersion sets.
        ConfigVersion();

        InitializeDatabase();
    }

    public List<AbstractMailEntry> GetMailList(MailQueryArg arguments)
    {
        List<AbstractMailEntry> entries = new List<AbstractMailEntry>();

        string queryString = GenerateQuery(arguments);

        List<DataRow> allEntries = db.ExecuteQuery(queryString).Rows;
        foreach (DataRow row in allEntries)
        {
            // A row that lacks one of the needed columns gives null, and that null is added to the
            // list as it is.
            entries.Add(GetMailFromDataRow(row));
        }

        return entries;
    }

    public AbstractMailEntry RetrieveMail(long mailId)
    {
        string queryString = "SELECT * FROM " + mailTableName + " WHERE id=" + mailId;

        List<DataRow> rows = db.ExecuteQuery(queryString).Rows;
        // Only the first row is used; when there is no row, the result is null.
        DataRow row = rows.Count > 0 ? rows[0] : null;

        if (row == null)
        {
            return null;
        }

        return GetMailFromDataRow(row);
    }

    public void DeleteMail(long mailId)
    {
        string queryString = "DELETE FROM " + mailTableName + " WHERE id=" + mailId;

        db.ExecuteNonQuery(queryString);
    }

    public HashSet<string> InteractedUsernames()
    {
        HashSet<string> interactedUsernames = new HashSet<string>();

        DataTable queryTable = db.ExecuteQuery("SELECT name FROM users");

        if (queryTable == null)
        {
            return interactedUsernames;
        }

        foreach (DataRow row in queryTable.Rows)
        {
            object usernameObj = string.Empty;
            if (row.TryGetValue("name", out usernameObj))
            {
                // Names come back in the serialized form in which AddInteractedUsername stored
                // them.
                interactedUsernames.Add(usernameObj as string);
            }
        }
        return interactedUsernames;
    }

    /// <summary>
    /// The serialized name is compared against the names already stored, and is sanitized only
    /// when placed in the SQL.
    /// </summary>
    public void AddInteractedUsername(string name)
    {
        StringBuilder outputString = new StringBuilder();

        Utils.SerializeString(name, outputString);

        string usernameBlob = outputString.ToString();

        if (!InteractedUsernames().Contains(usernameBlob))
        {
            db.ExecuteNonQuery("INSERT INTO users (name) VALUES ('" + SanitizeString(usernameBlob) + "')");
        }
    }

    public int GetLastMailTime()
    {
        // Reads the first row. Its value is cast to int, and a row without a time column gives 0.
        DataRow row = db.ExecuteQuery("SELECT time FROM lastMailTime LIMIT 1").Rows[0];
        object lastMailTime = 0;
        if (row.TryGetValue(timeKey, out lastMailTime))
        {
            return (int)lastMailTime;
        }

        return 0;
    }

    public int GetUnreadCount()
    {
        DataTable queryTable = db.ExecuteQuery("SELECT * FROM " + mailTableName + " WHERE read=0");

        return queryTable.Rows.Count;
    }

    public void UpdateLastMailTime(long p)
    {
        int time = GetLastMailTime();
        // The row is matched by its current value, read just before, because the table has no key
        // column.
        db.ExecuteNonQuery("UPDATE lastMailTime SET time=" + p + " WHERE time=" + time);
    }

    public void UpdateMailEntry(AbstractMailEntry mail)
    {
        // Uses the update form, so id, time and type stay as they were stored.
        ExecuteStoreMailQuery(mail, false);
    }

    #region private helper methods
    private List<long> GetListForDataTable(DataTable queryResult)
    {
        List<long> idList = new List<long>();

        foreach (DataRow row in queryResult.Rows)
        {
            object idObj;
            if (row.TryGetValue(idKey, out idObj))
            {
                idList.Add((long)idObj);
            }
        }

        return idList;
    }

    private string GenerateQuery(MailQueryArg arguments)
    {
        string queryString = "SELECT * FROM " + mailTableName;
        // Ordering and the optional LIMIT are built apart from the conditions and appended last,
        // so a limit listed before a condition still ends up at the end of the query.
        string outputQueryString = " ORDER BY id DESC";
        bool hasArg = false;
        foreach (var arg in arguments.activeArguments)
        {
            switch (arg)
            {
                case MailQueryArg.MailQueryArgs.Subject:
                    StringBuilder outputString = new StringBuilder();
                    // Quotes are doubled before serializing, in the same order
                    // ExecuteStoreMailQuery uses, so the filter matches the stored subject text.
                    Utils.SerializeString(SanitizeString(arguments.subject), outputString);

                    string filteredSubject = outputString.ToString();
                    // The first condition opens WHERE and later ones join with AND. For example,
                    // FromUID 42, ReadStatus false and RetrievalLimit 20 give "SELECT * FROM
                    // <table> WHERE fromUID='42' AND read=0 ORDER BY id DESC LIMIT 20".
                    queryString += hasArg ? " AND " : " WHERE ";
                    queryString += "subject='" + filteredSubject + "'";
                    break;
                case MailQueryArg.MailQueryArgs.FromUID:
                    queryString += hasArg ? " AND " : " WHERE ";
                    queryString += "fromUID='" + arguments.fromUID.ToString() + "'";
                    break;
                case MailQueryArg.MailQueryArgs.ToUID:
                    queryString += hasArg ? " AND " : " WHERE ";
                    queryString += "toUID='" + arguments.toUID.ToString() + "'";
                    break;
                case MailQueryArg.MailQueryArgs.FavStatus:
                    queryString += hasArg ? " AND " : " WHERE ";
                    int favNum = arguments.favStatus ? 1 : 0;
                    queryString += "fav=" + favNum;
                    break;
                case MailQueryArg.MailQueryArgs.ReadStatus:
                    queryString += hasArg ? " AND " : " WHERE ";
                    int readNum = arguments.readStatus ? 1 : 0;
                    queryString += "read=" + readNum;
                    break;
                case MailQueryArg.MailQueryArgs.MailState:
                    queryString += hasArg ? " AND " : " WHERE ";
                    int mailStatusNum = arguments.mailState;
                    queryString += "status=" + mailStatusNum;
                    break;
                case MailQueryArg.MailQueryArgs.RetrievalLimit:
                    outputQueryString += " LIMIT " + arguments.retrievalLimit;
                    continue;
                case MailQueryArg.MailQueryArgs.StartMailId:
                    queryString += hasArg ? " AND " : " WHERE ";
                    // Results run newest id first, so ids below startId give the next older page.
                    queryString += "id < " + arguments.startId;
                    break;
                case MailQueryArg.MailQueryArgs.StartCtime:
                    queryString += hasArg ? " AND " : " WHERE ";
                    queryString += "time > " + arguments.startCtime;
                    break;
                case MailQueryArg.MailQueryArgs.TypeList:
                    queryString += hasArg ? " AND " : " WHERE ";
                    // The types are OR-ed inside parentheses so that the group acts as one
                    // condition next to the AND-ed ones, for example "(type=1 OR type=3)".
                    queryString += "(";
                    bool appendedType = false;

                    foreach (MailType type in arguments.validTypes)
                    {
                        if (appendedType)
                        {
                            queryString += " OR ";
                        }
                        appendedType = true;

                        queryString += "type=" + (int)type;
                    }

                    queryString += ")";

                    break;
            }
            // RetrievalLimit skips this, since it adds no condition to the WHERE part.
            hasArg = true;
        }
        return queryString + outputQueryString;
    }

    private AbstractMailEntry GetMailFromDataRow(DataRow row)
    {
        object typeObj = 0;
        object jsonObj = string.Empty;
        object isReadObj = 0;
        object isFavoriteObj = 0;
        object mailStatusObj = 0;

        // Returns null unless all five columns are present in the row.
        if (row.TryGetValue(typeKey, out typeObj) &&
           row.TryGetValue(jsonKey, out jsonObj) &&
           row.TryGetValue(readKey, out isReadObj) &&
           row.TryGetValue(favKey, out isFavoriteObj) &&
           row.TryGetValue(mailStatusKey, out mailStatusObj)
            )
        {
            AbstractMailEntry mailEntry = GetMailForType(((int)typeObj));

            // The JSON column carries the full entry data, so fields not kept as columns come back
            // from it. The read and favorite flags are then set from their own 1-or-0 columns.
            mailEntry.ApplyData(Utils.Json2Object(jsonObj as string, true) as Hashtable);
            mailEntry.isRead = ((int)isReadObj) == 1;
            mailEntry.isFavorite = ((int)isFavoriteObj) == 1;

            return mailEntry;
        }

        return null;
    }

    private void ExecuteStoreMailQuery(AbstractMailEntry mailEntry, bool insert)
    {
        // The JSON and the subject are the only free text placed inside quotes, so both go through
        // SanitizeString. The subject is also serialized, which matches GenerateQuery's Subject
        // filter.
        string json = SanitizeString(Utils.Object2Json(mailEntry.data));

        int type = (int)mailEntry.type;
        long time = mailEntry.timeAsInt;
        long mail_id = mailEntry.mailID;
        int isRead = mailEntry.isRead ? 1 : 0;
        int isFav = mailEntry.isFavorite ? 1 : 0;
        string fromUID = mailEntry.fromUID.ToString();
        string toUID = mailEntry.toUID.ToString();

        StringBuilder outputString = new StringBuilder();
        Utils.SerializeString(SanitizeString(mailEntry.subject), outputString);
        string subject = outputString.ToString();

        int status = (int)mailEntry.status;

        string queryString = string.Empty;

        // The insert writes all ten columns. The update matches on id and leaves id, time and type
        // unchanged.
        if (insert)
        {
            queryString = "INSERT INTO " + mailTableName + " (id, time, status, type, read, fav, fromUID, toUID, subject, json) VALUES (" + mail_id + ", " + time + ", " + status + ", " + type + ", " + isRead + ", " + isFav + ",'" + fromUID + "','" + toUID + "','" + subject + "','" + json + "')";
        }
        else
        {
            queryString = "UPDATE " + mailTableName + " SET read=" + isRead + ", fav=" + isFav + ", status=" + status + ", fromUID='" + fromUID + "', toUID='" + toUID + "', subject='" + subject + "', json='" + json + "' WHERE id=" + mail_id;
        }

        db.ExecuteNonQuery(queryString);
    }

    /// <summary>
    /// For example, it's becomes it''s, which SQLite reads back as one quote inside a quoted
    /// string.
    /// </summary>
    public string SanitizeString(string input)
    {
        // Single quotes are escaped by doubling them
        input = Regex.Replace(input, @"[']", "''");

        return input;
    }

    private AbstractMailEntry GetMailForType(int type)
    {
        AbstractMailEntry mailEntry;

        MailType mailType = (MailType)type;

        switch (mailType)
        {
            // Player message
            case MailType.MAIL_TYPE_NORMAL:
                mailEntry = new PlayerMessage();
                break;
            // System messages
            case MailType.MAIL_TYPE_SYSTEM_NOTICE:
            case MailType.MAIL_TYPE_SYSTEM_ABYSS_RESULT_NOTICE:
                mailEntry = new SystemMessage();
                break;
            // Reports
            case MailType.MAIL_TYPE_PVP_BATTLE_REPORT:
            case MailType.MAIL_TYPE_PVP_SCOUT_REPORT:
            case MailType.MAIL_TYPE_PVE_BATTLE_REPORT:
            case MailType.MAIL_TYPE_MERLIN_TOWER_GATHER_DEFEND_LOSE:
            case MailType.MAIL_TYPE_ANNI_BATTLE_REPORT:
                mailEntry = new WarMessage();
                break;

            // Any type not listed above, including unknown values, becomes an OtherReportMessage.
            default:
                mailEntry = new OtherReportMessage();
                break;
        }

        return mailEntry;
    }

    private void InitializeDatabase()
    {
        CreateMailTable();

        CreateUserTable();

        CreateLastMailTimeTable();
    }

    private void ConfigVersion()
    {
        mailTableName = mailTableName + MailTableVersion() + PlayerData.inst.uid;
        // Must follow the name change, because MailInitSQL puts the final table name into the
        // CREATE statement.
        initSQL = MailInitSQL();
    }

    public void DebugTables()
    {
        DataTable mailQueryResult;
        #region debugging all tables
        mailQueryResult = db.ExecuteQuery("SELECT * FROM " + mailTableName);
        foreach (DataRow row in mailQueryResult.Rows)
        {
            string log = "MAIL INFO: ";
            object obj;
            foreach (string key in row.Keys)
            {
                row.TryGetValue(key, out obj);
                log += "[Key: " + key + ", value:" + obj.ToString() + "], ";
            }
        }
        #endregion
    }

    private void DeleteTables()
    {
        db.ExecuteNonQuery("DROP TABLE IF EXISTS " + mailTableName);
        db.ExecuteNonQuery("DROP TABLE IF EXISTS users");
        db.ExecuteNonQuery("DROP TABLE IF EXISTS lastMailTime");
    }

    private void CreateMailTable()
    {
        db.ExecuteNonQuery(initSQL);

        // Indexes the columns that GenerateQuery filters on; IF NOT EXISTS lets this run on every
        // Initialize.
        string queryString = "CREATE INDEX IF NOT EXISTS 'index' ON " + mailTableName + " (id, status, fav, type, fromUID, toUID, subject)";
        db.ExecuteNonQuery(queryString);
    }

    private void CreateUserTable()
    {
        string queryString = "CREATE TABLE IF NOT EXISTS users (name STRING, uid INT)";
        db.ExecuteNonQuery(queryString);
    }

    private void CreateLastMailTimeTable()
    {
        // IF NOT EXISTS lets the table creation repeat on every Initialize, but the insert after
        // it also runs each time and adds a row with time 0.
        db.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS lastMailTime (time INT)");

        db.ExecuteNonQuery("INSERT INTO lastMailTime (time) VALUES (0)");
    }

    private string MailTableVersion()
    {
        // Falls back to "1" when the config has no mail version entry.
        if (ConfigManager.inst.DB_GameConfig.GetData(MAIL_VERSION_CONFIG_KEY) != null)
            return ConfigManager.inst.DB_GameConfig.GetData(MAIL_VERSION_CONFIG_KEY).ValueString;

        return "1";
    }

    private string MailInitSQL()
    {
        if (ConfigManager.inst.DB_GameConfig.GetData(MAIL_INIT_SQL_CONFIG_KEY) != null)
        {
            string template = ConfigManager.inst.DB_GameConfig.GetData(MAIL_INIT_SQL_CONFIG_KEY).ValueString;

            // The config template receives the table name as {0}. Without that entry, a default
            // CREATE TABLE IF NOT EXISTS with the same ten columns is used.
            return string.Format(template, mailTableName);
        }

        return "CREATE TABLE IF NOT EXISTS " + mailTableName + " (id INT, time INT, status INT, read INT, fav INT, type INT, fromUID STRING, toUID STRING, subject STRING, json STRING)";
    }
    #endregion
}
