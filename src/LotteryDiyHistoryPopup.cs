/*
 * Lists the opened cards of the current lottery. Each show rebuilds the rows from
 * LotteryPrevItemDict in card-index order by cloning the hidden template into the grid. Each hide
 * destroys those rows.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// The prizes won in the current pick-your-prizes lottery: every card of the draw that has been
/// opened, in card order, with its item and amount.
/// </summary>
public class LotteryDiyHistoryPopup : Popup
{
    public UIScrollView scrollView;
    public UIGrid grid;
    /// <summary>One row per prize; the template stays hidden and is cloned.</summary>
    public RewardRender itemTemplate;
    public GameObject noRecordTip;

    private readonly List<GameObject> _rows = new List<GameObject>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        itemTemplate.gameObject.SetActive(false);
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRows();
    }

    void UpdateUI()
    {
        ClearRows();

        LotteryDiyBaseData lottery = LotteryDiyPayload.Instance.LotteryData;
        if (lottery != null)
        {
            List<int> indexes = new List<int>(lottery.LotteryPrevItemDict.Keys);
            // The keys are sorted so rows follow card order; for example, keys 5, 1, 3 give rows
            // for cards 1, 3, 5.
            indexes.Sort();
            for (int i = 0; i < indexes.Count; i++)
            {
                LotteryDiyBaseData.RewardData reward = lottery.LotteryPrevItemDict[indexes[i]];
                // Null entries and cards not yet opened get no row.
                if (reward == null || !reward.isOpen)
                {
                    continue;
                }
                GameObject go = NGUITools.AddChild(grid.gameObject, itemTemplate.gameObject);
                go.SetActive(true);
                go.GetComponent<RewardRender>().Feed(new SystemMessage.ItemReward
                {
                    internalID = reward.itemId,
                    amount = (int)reward.number
                });
                _rows.Add(go);
            }
        }
        // The tip shows whenever no opened card produced a row, which includes the case where
        // there is no lottery data.
        noRecordTip.SetActive(_rows.Count == 0);

        grid.repositionNow = true;
        grid.Reposition();
        scrollView.ResetPosition();
    }

    void ClearRows()
    {
        for (int i = 0; i < _rows.Count; i++)
        {
            // Destroy only takes effect at the end of the frame, so each row is deactivated first
            // to vanish at once.
            _rows[i].SetActive(false);
            Destroy(_rows[i]);
        }
        _rows.Clear();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
