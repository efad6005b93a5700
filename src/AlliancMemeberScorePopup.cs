/*
 * Popup that requests alliance member scores when opened and decodes each entry of the returned
 * ArrayList into AlliancePlayerScoreData. It sorts the entries highest score first and fills the
 * grid with one row per member, giving ranks 1..n in sorted order. Rows alternate between two
 * templates. isDestory stops the asynchronous callback from touching the UI after the object is
 * destroyed, and inited keeps UpdatUI from building the rows twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UI;

public class AlliancMemeberScorePopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public ActivityBaseData data;
    }

    public UIGrid grid;
    public UILabel title;
    public UIScrollView scrollView;
    public GameObject normtalItem;
    public GameObject backItem;
    private bool inited;
    private List<AlliancePlayerScoreData> scores;
    private ActivityBaseData data;
    private bool isDestory;
    
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        title.text = ScriptLocalization.Get("event_alliance_member_points_button", true);
        LoadData();
    }

    private void OnDestroy()
    {
        // The request callback checks this flag, because the response can arrive after the popup
        // has been destroyed.
        isDestory = true;
    }

    public void OnCloaseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }
    
    private void LoadData()
    {
        RequestManager.inst.SendRequest("activity:getAllianceMemberScore", null, new Action<bool, object>(LoadStepRankDataCallBack), true);
    }

    private void LoadStepRankDataCallBack(bool success, object data)
    {
        if (isDestory)
        {
            return;
        }
        // The list is created even when the request fails, so UpdatUI then builds an empty grid
        // instead of reading a null list.
        scores = new List<AlliancePlayerScoreData>();
        if (success)
        {
            ArrayList a = data as ArrayList;
            for(int i = 0; i < a.Count; ++i)
            {
                AlliancePlayerScoreData item =new AlliancePlayerScoreData();
                // Entries whose Decode returns false are left out of the ranking.
                if(item.Decode(a[i]))
                {
                    scores.Add(item);
                }
            }
            scores.Sort(new Comparison<AlliancePlayerScoreData>(Compare));
        }
        UpdatUI();
    }

    /// <summary>
    /// Sorts by score, highest first. Ties return 0, and List.Sort is not stable, so members with
    /// equal scores can come out in either order and get different ranks.
    /// </summary>
    private int Compare(AlliancePlayerScoreData a, AlliancePlayerScoreData b)
    {
        if(a.Score>b.Score)
        {
            return -1;
        }else if (a.Score == b.Score)
        {
            return 0;
        }
        return 1;
    }
    public void UpdatUI()
    {
        if (inited)
            return;
        if (isDestory)
        {
            return;
        }
        ClearGrid();
        for(int i = 0; i < scores.Count;++i)
        {
            AlliancMemeberScoreItem item = GetItem(i);
            // Ranks are written after sorting, so they follow the sorted position, not the server
            // order.
            scores[i].Rank = i + 1;
            item.SetData(scores[i]);
        }

        grid.Reposition();
        // The scroll reset is delayed by a short interval so that it runs after the grid has been
        // repositioned.
        Utils.ExecuteInSecs(0.01f, () =>
        {
            scrollView.ResetPosition();
        });

        inited = true;
    }

    private AlliancMemeberScoreItem GetItem( int index)
    {
        GameObject go = null;
        // Position 0 uses backItem and position 1 uses normtalItem ((1+1)%2 == 0), and so on in
        // turn.
        if ((index + 1) % 2 == 0)
        {
            go = normtalItem;
        }
        else
        {
            go = backItem;
        }
        GameObject item = NGUITools.AddChild(grid.gameObject, go);
        item.SetActive(true);
        AlliancMemeberScoreItem ins = item.GetComponent<AlliancMemeberScoreItem>();
        return ins;
    }

    private void ClearGrid()
    {
        UIUtils.CleanGrid(grid);
    }
}
