using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// Ranking of a staged event ("Activity/ActivityRankPopup"), opened with a
/// TimeLimitActivityRankPopup.Parameter: the current stage's ranking when isStepRank is set,
/// otherwise the overall ranking. Alliance events rank alliances, the other events players. The
/// list comes from the server: a "rank" list of {"name", "score"} in rank order.
/// </summary>
public class ActivityRankPopup : Popup
{
    public UILabel title;
    public UILabel myRank;
    public UILabel noRankTip;
    public UIScrollView scrollView;
    public UIGrid grid;
    /// <summary>Row template, cloned once per ranked entry.</summary>
    public UILabel rowTemplate;

    private ActivityBaseData _data;
    private bool _isStepRank;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        TimeLimitActivityRankPopup.Parameter param = orgParam as TimeLimitActivityRankPopup.Parameter;
        if (param != null)
        {
            _data = param.data;
            _isStepRank = param.isStepRank;
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        rowTemplate.gameObject.SetActive(false);
        ClearRows();
        RoundActivityData roundData = _data as RoundActivityData;
        title.text = Utils.XLAT(_isStepRank ? "event_stage_rankings_name" : "event_overall_ranking_name");
        long rank = roundData == null ? 0 : (_isStepRank ? roundData.CurrentRoundRank : roundData.ActivityRank);
        myRank.text = string.Format(Utils.XLAT("event_rank_num"), rank > 0 ? rank.ToString() : "~");
        noRankTip.gameObject.SetActive(false);
        if (_data == null)
            return;
        LoadRank(roundData);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRows();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    /// <summary>
    /// The action depends on who is ranked (alliances or players) and on which ranking is shown.
    /// </summary>
    private string RankAction
    {
        get
        {
            if (_data.Type == ActivityBaseData.ActivityType.AllianceActivity)
                return _isStepRank ? "activity:getAllianceStepRank" : "activity:getAllianceTotalRank";
            return _isStepRank ? "activity:getStepRank" : "activity:getTotalRank";
        }
    }

    private void LoadRank(RoundActivityData roundData)
    {
        Hashtable postData = new Hashtable();
        postData["activity_id"] = _data.ActivityId;
        if (_isStepRank && roundData != null && roundData.CurrentRound != null)
            postData["round_id"] = roundData.CurrentRound.ActivitySubConfigID;
        MessageHub.inst.GetPortByAction(RankAction).SendRequest(postData, (bool ret, object orgData) =>
        {
            // The popup may have closed before the answer came.
            if (!ret || this == null || !IsShown)
                return;
            ClearRows();
            Hashtable result = orgData as Hashtable;
            ArrayList rankList = result != null ? result["rank"] as ArrayList : null;
            int rank = 0;
            if (rankList != null)
            {
                foreach (object entry in rankList)
                {
                    Hashtable row = entry as Hashtable;
                    if (row == null)
                        continue;
                    string name = string.Empty;
                    long score = 0;
                    DatabaseTools.UpdateData(row, "name", ref name);
                    DatabaseTools.UpdateData(row, "score", ref score);
                    rank++;
                    AddRow(string.Format("{0}. {1}  {2}", rank, name, Utils.FormatThousands(score.ToString())));
                }
            }
            noRankTip.gameObject.SetActive(rank == 0);
            grid.Reposition();
            scrollView.ResetPosition();
        }, true);
    }

    private void AddRow(string text)
    {
        GameObject go = NGUITools.AddChild(grid.gameObject, rowTemplate.gameObject);
        go.SetActive(true);
        go.GetComponent<UILabel>().text = text;
    }

    private void ClearRows()
    {
        foreach (Transform child in grid.GetChildList())
        {
            if (child != rowTemplate.transform)
            {
                child.gameObject.SetActive(false);
                Object.Destroy(child.gameObject);
            }
        }
    }
}
