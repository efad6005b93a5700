/*
 * Shows the player's arena battle history. On open, the popup writes lifetime join, win and loss
 * counts and the win rate from the current arena data. It then spawns one DKArenaRecodeItem per
 * entry from DragonKnightUtils.GetDKArenaHistory. Each item shows how long ago the fight was, the
 * opponent name and a coloured result, and opens the arena result popup with its stored parameter.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UI;

public class DKArenaRecodeData
{
    public int time = 0;
    public string userName;
    public int isWin = 1;

    public void Decode(string json)
    {
    }
}

public class DKArenaRecodeItem : MonoBehaviour
{
    public UILabel time;
    public UILabel userName;
    public UILabel isWin;
    DragonKnightPVPResultPopup.Parameter _data;

    public void OnViewReport()
    {
        UIManager.inst.OpenPopup("DragonKnight/DragonKnightArenaResultPopup", _data);
    }

    public void SetData(DragonKnightPVPResultPopup.Parameter data)
    {
        _data = data;
        time.text = GetFormatTime(data.time);
        userName.text = data.target.userName_Alliance_Name;
        string str = ScriptLocalization.Get("dragon_knight_pvp_success",true);
        isWin.color = Color.green;

        // Green success is the default, red marks a loss and white a draw. Any other result value
        // shows as success.
        if (data.win == BattleManager.BATTLE_RESULT_LOST)
        {
            str = ScriptLocalization.Get("dragon_knight_pvp_fail",true);
            isWin.color = Color.red;
        }
        else if (data.win == BattleManager.BATTLE_RESULT_DRAW)
        {
            str = ScriptLocalization.Get("dragon_knight_pvp_draw",true);
            isWin.color = Color.white;
        }
        isWin.text = str;
    }

    /// <summary>
    /// Turns a start timestamp into elapsed days, hours and minutes against server time. Under 60
    /// seconds gives the less-than-a-minute text. Example: 90061 seconds gives 1 day, 1 hour and 1
    /// minute.
    /// </summary>
    private string GetFormatTime(int startTime)
    {
        int left = NetServerTime.inst.ServerTimestamp - startTime;
        if (left < 60)
        {
            return Utils.XLAT("chat_time_less_than_min");
        }

        int days = left / 3600 / 24;
        int hours = left / 3600 % 24;
        int min = left % 3600 / 60;

        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
        // Days and hours are left empty when zero. Minutes are always filled, so exactly 3600
        // seconds gives hour 1 and minute 0.
        keyValuePairs.Add("d", (days > 0) ? days.ToString() + Utils.XLAT("chat_time_day") : string.Empty);
        keyValuePairs.Add("h", (hours > 0) ? hours.ToString() + Utils.XLAT("chat_time_hour") : string.Empty);
        keyValuePairs.Add("m", (min >= 0) ? min.ToString() + Utils.XLAT("chat_time_min") : string.Empty);
        return ScriptLocalization.GetWithPara("chat_time_display", keyValuePairs, true);
    }
}

public class DKArenaRecodePopup : Popup
{
    public UILabel title;
    public UILabel total;
    public UILabel lostTimes;
    public UILabel winTimes;
    public UILabel winPrecents;
    public DKArenaRecodeItem itemPrefab;
    public UIGrid grid;
    public UIScrollView scrollView;
    List<DKArenaRecodeItem> _total = new List<DKArenaRecodeItem>();


    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }

    void UpdateUI()
    {
        DB.UserDKArenaData data = DB.DBManager.inst.DB_DKArenaDB.GetCurrentData();
        total.text = data.totalJoinTimes.ToString();
        winTimes.text = data.totalWinTimes.ToString();
        lostTimes.text = data.totalLoseTimes.ToString();
        // The total win rate is multiplied by 100, so 0.5 shows as "50%".
        winPrecents.text = data.TotalWinPrecent * 100 + "%";
        var historys = DragonKnightUtils.GetDKArenaHistory();
        for (int i = 0; i < historys.Count; i++)
        {
            var item = GetItem();
            item.SetData(historys[i]);
        }
        grid.Reposition();
        // After repositioning, the scroll view is reset so the list starts at its first entry.
        scrollView.ResetPosition();
    }

    DKArenaRecodeItem GetItem()
    {
        GameObject go = NGUITools.AddChild(grid.gameObject, itemPrefab.gameObject);
        NGUITools.SetActive(go, true);
        var item = go.GetComponent<DKArenaRecodeItem>();
        _total.Add(item);
        return item;
    }

    void AddEventHandler()
    {
    }

    void RemoveEventHandler()
    {
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        UpdateUI();
        AddEventHandler();
    }

    private void OnLoadDataCallBack(bool success, object result)
    {
        UpdateUI();
        AddEventHandler();
        _total.Clear();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        RemoveEventHandler();
    }
}
