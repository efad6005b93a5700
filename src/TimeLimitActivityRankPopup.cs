/*
 * Opening with a Parameter sets the title by rank kind and sends one rank request, whose action
 * depends on the event data's type. The reply rebuilds the rows by cloning the hidden template
 * under the grid and sets the player's own rank line. Rows are tracked in _rows so that each new
 * reply, and closing, destroys the previous set.
 */
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// Ranking of an event, for the current stage or the whole event: loads the list from the server
/// ("activity:getStepRank"/"getTotalRank", the alliance ones for the alliance event,
/// "activity:getSingleRank" for the personal event) and shows rank, name and score per row.
/// </summary>
public class TimeLimitActivityRankPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public ActivityBaseData data;
        public bool isStepRank;
    }

    public UILabel title;
    public UILabel myRank;
    public UIGrid grid;
    public UIScrollView scrollView;
    public GameObject itemTemplate;

    private Parameter _param;
    private List<GameObject> _rows = new List<GameObject>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // _param may be null; the title then falls back to the overall name and RequestRank
        // returns without sending.
        _param = orgParam as Parameter;
        if (itemTemplate != null)
            itemTemplate.SetActive(false);
        if (title != null)
            title.text = Utils.XLAT(_param != null && _param.isStepRank ? "event_stage_rankings_name" : "event_overall_ranking_name");
        RequestRank();
    }

    /// <summary>
    /// Personal events are checked first and use one action for both stage and overall; alliance
    /// events, then all others, choose stage or total by isStepRank. This needs _param and its
    /// data, which RequestRank checks before reading it.
    /// </summary>
    private string RankAction
    {
        get
        {
            if (_param.data is PersonalActivityData)
                return "activity:getSingleRank";
            if (_param.data is AllianceActivityData)
                return _param.isStepRank ? "activity:getAllianceStepRank" : "activity:getAllianceTotalRank";
            return _param.isStepRank ? "activity:getStepRank" : "activity:getTotalRank";
        }
    }

    private void RequestRank()
    {
        if (_param == null || _param.data == null)
            return;
        Hashtable postData = new Hashtable();
        postData["activity_id"] = _param.data.ActivityId;
        RoundActivityData round = _param.data as RoundActivityData;
        // round_id is sent only for a stage rank of a round event that has a current round;
        // otherwise the request carries only activity_id.
        if (_param.isStepRank && round != null && round.CurrentRound != null)
            postData["round_id"] = round.CurrentRound.configId;
        MessageHub.inst.GetPortByAction(RankAction).SendRequest(postData, OnRankLoaded, true);
    }

    /// <summary>
    /// Reply: "ranks" (list of {"rank", "name", "acronym", "score"}) and "my_rank".
    /// </summary>
    private void OnRankLoaded(bool ret, object data)
    {
        // this == null uses Unity's overloaded comparison, true once the popup's object is
        // destroyed, so a reply arriving after that does nothing.
        if (!ret || this == null)
            return;
        Hashtable table = data as Hashtable;
        if (table == null)
            return;
        // Rows are cleared only once a table arrives, so a failed request keeps the earlier list.
        ClearRows();
        ArrayList list = table["ranks"] as ArrayList;
        if (list != null)
        {
            foreach (object entry in list)
                AddRow(entry as Hashtable);
        }
        long mine = 0;
        DB.DatabaseTools.UpdateData(table, "my_rank", ref mine);
        // mine starts at 0, so unless the reply sets a positive rank the line shows "~"; a my_rank
        // of 12 shows the translated prefix, a space, then 12.
        if (myRank != null)
            myRank.text = Utils.XLAT("event_my_ranking") + " " + (mine > 0 ? mine.ToString() : "~");
        // Reposition lays out the new rows and ResetPosition scrolls back to the start.
        if (grid != null)
            grid.Reposition();
        if (scrollView != null)
            scrollView.ResetPosition();
    }

    private void AddRow(Hashtable entry)
    {
        // A bad entry, or a missing template or grid, adds no row, so the list can be shorter than
        // ranks.
        if (entry == null || itemTemplate == null || grid == null)
            return;
        long rank = 0;
        long score = 0;
        string name = string.Empty;
        string acronym = string.Empty;
        DB.DatabaseTools.UpdateData(entry, "rank", ref rank);
        DB.DatabaseTools.UpdateData(entry, "score", ref score);
        DB.DatabaseTools.UpdateData(entry, "name", ref name);
        DB.DatabaseTools.UpdateData(entry, "acronym", ref acronym);

        GameObject go = NGUITools.AddChild(grid.gameObject, itemTemplate);
        go.SetActive(true);
        UILabel[] labels = go.GetComponentsInChildren<UILabel>(true);
        // With an acronym the shown name is the acronym in parentheses followed by the name:
        // acronym "XY" and name "Ann" give "(XY)Ann".
        string fullName = string.IsNullOrEmpty(acronym) ? name : string.Format("({0}){1}", acronym, name);
        string[] texts = { rank.ToString(), fullName, Utils.FormatThousands(score.ToString()) };
        // Labels take rank, name and score in the order GetComponentsInChildren returns them;
        // surplus labels keep the template's text, and with fewer labels the later texts are
        // dropped.
        for (int i = 0; i < labels.Length && i < texts.Length; i++)
            labels[i].text = texts[i];
        _rows.Add(go);
    }

    private void ClearRows()
    {
        for (int i = 0; i < _rows.Count; i++)
            Object.Destroy(_rows[i]);
        _rows.Clear();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // Destroys the rows on close so a reopened popup starts empty.
        ClearRows();
    }

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
