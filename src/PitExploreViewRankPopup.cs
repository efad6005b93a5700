using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// The rankings of past abyss (pit exploration) rounds: per round, its dates, then the ranked
/// alliances with their kingdom and score, in the order the server sent them.
/// </summary>
public class PitExploreViewRankPopup : Popup
{
    public class Parameter : PopupParameter
    {
        /// <summary>One entry per round, keyed by the round's start time.</summary>
        public List<KeyValuePair<int, List<PitExplorePayload.PitRankDataWithTime>>> rankDataList;
    }

    public UIScrollView scrollView;
    public UITable table;
    /// <summary>Round heading; the template stays hidden and is cloned.</summary>
    public UILabel roundTemplate;
    /// <summary>One ranked alliance; the template stays hidden and is cloned.</summary>
    public UILabel rankTemplate;
    public GameObject noRankTip;

    private readonly List<GameObject> _rows = new List<GameObject>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;
        roundTemplate.gameObject.SetActive(false);
        rankTemplate.gameObject.SetActive(false);
        ClearRows();

        if (param != null && param.rankDataList != null)
        {
            for (int i = 0; i < param.rankDataList.Count; i++)
            {
                List<PitExplorePayload.PitRankDataWithTime> ranks = param.rankDataList[i].Value;
                if (ranks == null || ranks.Count == 0)
                {
                    continue;
                }
                AddRow(roundTemplate, string.Format("{0} ~ {1}",
                    Utils.FormatTimeMMDDHHMMSS(ranks[0].startTime, "-"), Utils.FormatTimeMMDDHHMMSS(ranks[0].endTime, "-")));
                for (int j = 0; j < ranks.Count; j++)
                {
                    PitExplorePayload.PitRankData rank = ranks[j].pitRankData;
                    string name = string.IsNullOrEmpty(rank.Acronym) ? rank.Name : string.Format("({0}){1}", rank.Acronym, rank.Name);
                    AddRow(rankTemplate, string.Format("{0}. {1}  K{2}  {3}", j + 1, name, rank.WorldId,
                        Utils.FormatThousands(rank.Score.ToString())));
                }
            }
        }
        noRankTip.SetActive(_rows.Count == 0);

        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRows();
    }

    void AddRow(UILabel template, string text)
    {
        GameObject go = NGUITools.AddChild(table.gameObject, template.gameObject);
        go.SetActive(true);
        go.GetComponent<UILabel>().text = text;
        _rows.Add(go);
    }

    void ClearRows()
    {
        for (int i = 0; i < _rows.Count; i++)
        {
            _rows[i].SetActive(false);
            Destroy(_rows[i]);
        }
        _rows.Clear();
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
