/*
 * Tracks whether the host player is a moderator and with what world, name and language.
 * InitFromHashtable reads the first record under "moderator" from the login payload. Init then
 * subscribes to live "moderator" pushes. A push for the host uid updates the flag and fields, and
 * clears local moderator mail when the status changes.
 */
using System.Collections;

public class PlayerModeratorInfo
{
    private const string dataKey = "moderator";
    private const string uidStr = "uid";
    private const string worldIdStr = "world_id";
    private const string modnameStr = "mod_name";
    private const string modlangStr = "mod_language";

    public long uid = 0;
    public long world_id = 0;
    public string mod_name = null;
    public string mod_language = null;

    /// <summary>
    /// Set true by any login payload with a moderator record and afterwards changed only by pushes.
    /// </summary>
    public bool IsModerator = false;

    private bool openModMode = false;
    public PlayerModeratorInfo()
    {
    }
    public bool OpenModMode
    {
        get
        {
            return openModMode;
        }
        set
        {
            openModMode = value;
        }
    }
    public void InitFromHashtable(Hashtable playerrootdata)
    {
        if (playerrootdata.ContainsKey(dataKey))
        {
            // Only the first record is used, and an empty list leaves every field unchanged.
            ArrayList ar = playerrootdata[dataKey] as ArrayList;
            if (ar.Count > 0)
            {
                Hashtable data = ar[0] as Hashtable;
                DB.DatabaseTools.UpdateData(data, uidStr, ref uid);
                DB.DatabaseTools.UpdateData(data, worldIdStr, ref world_id);
                DB.DatabaseTools.UpdateData(data, modnameStr, ref mod_name);
                DB.DatabaseTools.UpdateData(data, modlangStr, ref mod_language);
                IsModerator = true;
            }
        }
    }
    /// <summary>
    /// Registers for pushes on the same action name as the login key; PlayerData calls this after
    /// InitFromHashtable.
    /// </summary>
    public void Init()
    {
        MessageHub.inst.GetPortByAction(dataKey).AddEvent(OnModeratorInfoChanged);
    }
    private void OnModeratorInfoChanged(object data)
    {
        Hashtable htData = data as Hashtable;
        long pid = 0;
        DB.DatabaseTools.UpdateData(htData, uidStr, ref pid);
        // Pushes for other uids are ignored.
        if (pid == PlayerData.inst.hostPlayer.uid)
        {
            long status = 0;
            DB.DatabaseTools.UpdateData(htData, "mod_status", ref status);
            // Any nonzero status means moderator; a missing status reads as 0 and so as not a
            // moderator.
            bool isModerator = status == 0 ? false : true;

            // Moderator mail is deleted locally only when the status actually flips, in either
            // direction.
            if (isModerator != IsModerator)
            {
                PlayerData.inst.mail.DeleteMailsByCategoryLocal(MailCategory.Mod);
            }

            IsModerator = isModerator;

            DB.DatabaseTools.UpdateData(htData, worldIdStr, ref world_id);
            DB.DatabaseTools.UpdateData(htData, modnameStr, ref mod_name);
            DB.DatabaseTools.UpdateData(htData, modlangStr, ref mod_language);
        }
    }
}
