/*
 * Fetches one history log through the message port for its action. It turns each entry into
 * IHistoryData and raises OnFetchDataFinish. The action suffix decides the title, the empty text
 * and how entries are parsed. Destroy marks the proxy so a late reply is dropped, unhooks
 * listeners and empties the data.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Loads a history log through its server action for the history popup: anniversary challenge
/// logs ("...:getChallengeHistory", lines of "time|type|name|seat") become AnniversaryHistroyData,
/// other logs (alliance magic war) lines of text with an "is_ally" flag.
/// </summary>
public class HistoryDataProxy
{
    private class TextHistoryData : IHistoryData
    {
        public string Content { get; set; }
        public bool IsAlly { get; set; }
    }

    private readonly string _action;
    private readonly List<IHistoryData> _datas = new List<IHistoryData>();
    private bool _destroyed;

    public event Action OnFetchDataFinish;

    public HistoryDataProxy(string action)
    {
        _action = action;
    }

    bool IsChallengeLog
    {
        // The suffix test ignores case, so an action ending in ":GETCHALLENGEHISTORY" also counts
        // as a challenge log.
        get { return _action.EndsWith(":getChallengeHistory", StringComparison.OrdinalIgnoreCase); }
    }

    public string GetTitle()
    {
        return Utils.XLAT(IsChallengeLog ? "event_anniversary_challenge_history_title" : "alliance_altar_war_log_title");
    }

    public string GetEmptyLabel()
    {
        return Utils.XLAT(IsChallengeLog ? "event_anniversary_challenge_history_empty" : "alliance_altar_war_log_empty");
    }

    public List<IHistoryData> GetData()
    {
        // Callers get a copy, so a refetch that clears _datas doesn't change a list they already
        // hold.
        return new List<IHistoryData>(_datas);
    }

    public void FetchData()
    {
        MessageHub.inst.GetPortByAction(_action).SendRequest(null, (ret, data) =>
        {
            // On a failed reply the old data is kept and no event fires.
            if (_destroyed || !ret)
                return;
            _datas.Clear();
            ArrayList list = data as ArrayList;
            // The reply may be the list itself or a table holding it under "list". Anything else
            // leaves the data empty, and the finish event still fires.
            if (list == null && data is Hashtable)
                list = ((Hashtable)data)["list"] as ArrayList;
            if (list != null)
                foreach (object entry in list)
                    Add(entry);
            if (OnFetchDataFinish != null)
                OnFetchDataFinish();
        }, true);
    }

    void Add(object entry)
    {
        if (IsChallengeLog)
        {
            AnniversaryHistroyData line = new AnniversaryHistroyData();
            // Entries whose text Parse rejects are dropped, as are null entries.
            if (entry != null && line.Parse(entry.ToString()))
                _datas.Add(line);
            return;
        }
        Hashtable row = entry as Hashtable;
        if (row != null)
            _datas.Add(new TextHistoryData { Content = Convert.ToString(row["content"]), IsAlly = Utils.TryParseLong(row, "is_ally") != 0 });
        else if (entry != null)
            _datas.Add(new TextHistoryData { Content = entry.ToString(), IsAlly = true });
    }

    public void Destroy()
    {
        _destroyed = true;
        OnFetchDataFinish = null;
        _datas.Clear();
    }
}
