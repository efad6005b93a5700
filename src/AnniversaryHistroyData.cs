/*
 * Holds one history entry parsed from a '|'-separated record. Parse stores the start time, decodes
 * the player name, picks a localized description by outcome code, and prefixes the text with a
 * relative time built by GetFormatTime from the server clock.
 */
using I2.Loc;

public class AnniversaryHistroyData : IHistoryData
{
    private int _time;
    private string _content = string.Empty;
    public int StartTime { get { return _time; } }
    public string Content { get { return _content; } set { _content = value; } }

    public bool IsAlly { get; set; }

    private string GetFormatTime()
    {
        // Elapsed seconds between the stored start time and the current server timestamp.
        int tempTime = NetServerTime.inst.ServerTimestamp - StartTime;
        int day = 0;
        int hour = 0;
        int min = 0;

        if (tempTime < 60)
        {
            return Utils.XLAT("chat_time_less_than_min");
        }

        // Example: 90061 seconds gives day = 90061/3600/24 = 1, hour = 25 % 24 = 1, and min =
        // 61/60 = 1. Day and hour are omitted when zero, but minutes are always included because
        // tempTime is at least 60 here.
        day = tempTime / 3600 / 24;
        hour = tempTime / 3600 % 24;
        min = tempTime % 3600 / 60;
        System.Collections.Generic.Dictionary<string, string> parms = new System.Collections.Generic.Dictionary<string, string>();
        parms.Add("d", day > 0 ? day.ToString() + Utils.XLAT("chat_time_day") : string.Empty);
        parms.Add("h", hour > 0 ? hour.ToString() + Utils.XLAT("chat_time_hour") : string.Empty);
        parms.Add("m", min >= 0 ? min.ToString() + Utils.XLAT("chat_time_min") : string.Empty);
        return ScriptLocalization.GetWithPara("chat_time_display", parms, true);
    }

    public bool Parse(string json)
    {
        if (string.IsNullOrEmpty(json))
            return false;
        // Expected fields are start time, outcome code, name and slot index; fewer than four
        // fields makes Parse fail.
        string[] infos = json.Split(new char[] { '|' });
        if (infos.Length < 4)
            return false;
        // A field that fails TryParse leaves its value at 0.
        int.TryParse(infos[0], out _time);
        int info = 0;
        int.TryParse(infos[1], out info);
        // The name goes through XLAT, is then Base64-decoded with the default encoding, and is
        // finally localized; text that is not valid Base64 makes FromBase64String throw.
        string name = Utils.XLAT(infos[2]);
        byte[] bytes = System.Convert.FromBase64String(name);
        name = System.Text.Encoding.Default.GetString(bytes);
        name = ScriptLocalization.Get(name, true);
        int index = 0;
        int.TryParse(infos[3], out index);
        string new_des = string.Empty;

        // The slot config is looked up by the index as a string and is read only by cases 1 and 3.
        AnniversaryChampionMainInfo mainInfo = ConfigManager.inst.DB_AnniversaryChampionMain.GetData(index + string.Empty);
        System.Collections.Generic.Dictionary<string, string> parms = new System.Collections.Generic.Dictionary<string, string>();
        // Only code 1 marks the entry as ally. Case 3 numbers its parameters from "0". Any other
        // code leaves the description key empty.
        switch (info)
        {
            case 1: //攻打成功玩家，胜利
                {
                    new_des = "event_1_year_tournament_tournament_victory_description";
                    parms.Add("1", name);
                    parms.Add("2", mainInfo.LocalName);
                    IsAlly = true;
                }
                break;
            case 2:  //被别人打下，失败
                {
                    new_des = "event_1_year_tournament_tournament_defeat_description";
                    parms.Add("1", name);
                }
                break;
            case 3:  //攻打国王未成功
                {
                    new_des = "event_1_year_tournament_tournament_defeat_result_description";
                    parms.Add("0", name);
                    parms.Add("1", mainInfo.LocalName);
                }
                break;
        }
        Content = GetFormatTime() + " " + ScriptLocalization.GetWithPara(new_des, parms, true);
        return true;
    }
}
