/*
 * Shows one ceremony log entry as a single coloured label line: a colour tag, the formatted time,
 * two spaces, then a localized message for the entry's action. The action string picks both the
 * colour and the localization key, and the first parameter fills the message's placeholder.
 */
using UnityEngine;

public class CeremonyHistoryItem : MonoBehaviour
{
    public UILabel Content;
    /// <summary>
    /// Maps the action strings carried by LogData to the localization keys used to build each
    /// message.
    /// </summary>
    struct StringKey
    {
        public const string START = "start";
        public const string DONATE = "donate";
        public const string SUCSESS = "sucsess";
        public const string FAILED = "failed";
        public static System.Collections.Generic.Dictionary<string, string> TypeStrings = new System.Collections.Generic.Dictionary<string, string>
        {
            {START,"alliance_hero_hall_log_organized_ceremony"},
            {DONATE,"alliance_hero_hall_log_helped_ceremony"},
            {SUCSESS,"alliance_hero_hall_log_ceremony_completed"},
            {FAILED,"alliance_hero_hall_log_ceremony_failed"},
        };
    }
    /// <summary>
    /// Only the start, success and failed actions produce text; any other action, donate included,
    /// leaves colour and message empty, so the label shows just the time. Each handled case reads
    /// parameters[0], so those entries need at least one parameter.
    /// </summary>
    public void SetData(CeremonyHistoryPopup.LogData info)
    {
        string str = string.Empty;
        string color = string.Empty;

        switch (info.action)
        {
            case StringKey.START:
                // White for start, green for success and red for failure; the tag is prepended to
                // the whole line, so it also colours the timestamp.
                color = "[FFFFFF]";
                str = string.Format(Utils.XLAT(StringKey.TypeStrings[info.action]), info.parameters[0].ToString());
                break;
            case StringKey.SUCSESS:
                color = "[00CD00]";
                str = string.Format(Utils.XLAT(StringKey.TypeStrings[info.action]), info.parameters[0].ToString());
                break;
            case StringKey.FAILED:
                color = "[FF0000]";
                str = string.Format(Utils.XLAT(StringKey.TypeStrings[info.action]), info.parameters[0].ToString());
                break;
        }

        Content.text = color + GetTimeString(info.time) + "  " + str;
    }
    string GetTimeString(long time)
    {
        return Utils.FormatTimeForMail(time);
    }

    string GetUserName(object uid)
    {
        int int_uid = 0;
        // Converts the string uid to an int before the user lookup; a missing user yields "no
        // name".
        DB.DatabaseTools.UpdateData((string)uid, out int_uid);
        var data = DB.DBManager.inst.DB_User.Get(int_uid);
        return (data != null) ? data.userName : "no name";
    }

}
