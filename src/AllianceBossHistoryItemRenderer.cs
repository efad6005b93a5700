/*
 * Formats one line of portal history. SetData turns the event timestamp into seconds elapsed by
 * server time. UpdateUI splits those seconds into days, hours and minutes for the localized time
 * text, then places that text with the player and boss names into the history sentence.
 */
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;

public class AllianceBossHistoryItemRenderer : MonoBehaviour
{
    public UILabel historyItem;

    private long time;
    private string playerName;
    private string bossName;
    public void SetData(long time, string playerName, string bossName)
    {
        this.time = NetServerTime.inst.ServerTimestamp - time;
        this.playerName = playerName;
        this.bossName = bossName;

        UpdateUI();
    }

    private void UpdateUI()
    {
        // 93,780 seconds gives 1 day, 2 hours and 3 minutes; a day or hour part of zero is left
        // out of the text.
        long day = time / 3600 / 24;
        long hour = time / 3600 % 24;
        long minutes = time % 3600 / 60;

        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("d", day > 0 ? day + Utils.XLAT("chat_time_day") : string.Empty);
        para.Add("h", hour > 0 ? hour + Utils.XLAT("chat_time_hour") : string.Empty);
        para.Add("m", minutes >= 0 ? minutes + Utils.XLAT("chat_time_min") : string.Empty);
        string lastTime = ScriptLocalization.GetWithPara("chat_time_display", para, true);
        
        para.Clear();

        // Numbered keys fill placeholders 0 to 2 of the history text: time, player name and boss
        // name.
        para.Add("0", lastTime);
        para.Add("1", playerName);
        para.Add("2", Utils.XLAT(bossName));

        historyItem.text = ScriptLocalization.GetWithPara("alliance_portal_history_description", para, true);
    }
}
