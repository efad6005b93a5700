/*
 * Shows the player's legends as pooled cells in a grid, one cell per available slot, sorted by
 * level, then power, then id, highest first. OnShow sets up the pool once, draws from local data,
 * then asks the server for legends and redraws if the reply succeeds. Hiding or closing clears
 * every cell and returns it to the pool. Tapping a filled cell opens the detail dialog, and the
 * add button opens the slot purchase popup with Refresh as its callback.
 */
using DB;
using I2.Loc;
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class LegendListDlg : Dialog
{
    public class LengendSortRule : IComparer<LegendData>
    {
        /// <summary>
        /// Higher Level comes first, then higher Power, then higher LegendID, e.g. two level 10
        /// legends with powers 800 and 500 put the 800 one first.
        /// </summary>
        public int Compare(LegendData x, LegendData y)
        {
            if (x.Level > y.Level)
            {
                return -1;
            }
            else if (x.Level < y.Level)
            {
                return 1;
            }

            if (x.Power > y.Power)
            {
                return -1;
            }
            else if (x.Power < y.Power)
            {
                return 1;
            }

            if (x.LegendID > y.LegendID)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }
    }

    public UIGrid grid;
    public UIScrollView scroll;
    public GameObject itemTemplate;
    public GameObject itemRoot;
    public UILabel title;
    public UILabel ownLegend;
    public UILabel totalLegend;

    private bool m_Initialized = false;
    private int totalNum = 0;
    private int buyprice = 30;

    private GameObjectPool m_ItemPool = new GameObjectPool();

    List<LegendItem> lstItemUI = new List<LegendItem>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // The pool is bound to the template once per dialog instance; later shows reuse it.
        if (!m_Initialized)
        {
            m_ItemPool.Initialize(itemTemplate, grid.gameObject);
            m_Initialized = true;
        }
        // Drawing before the request shows cached data right away, and ResultHandler redraws when
        // the server reply arrives.
        Refresh();
        MessageHub.inst.GetPortByAction("Legend:loadLegends").SendRequest(null, ResultHandler, true);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clear();
    }

    public void GetMoreHeroes()
    {
        // If the back button is visible, the previous dialog is restored instead of opening
        // recruitment.
        if (uiManagerPanel.BT_Back.gameObject.activeSelf)
        {
            UIManager.inst.BackToPreDlg();
        }
        else
        {
            UIManager.inst.OpenDlg("Legend/LegendRecruitmentDlg");
        }
    }

    public void OnLegendItemClick(long legendId)
    {
        // Indexes Datas directly, so the id must already be in the local legend data.
        LegendData d = DBManager.inst.DB_Legend.Datas[legendId];
        LegendDetailDlg.LegendDetailDlgParameter paramer = new LegendDetailDlg.LegendDetailDlgParameter();
        paramer.legendData = d;
        UIManager.inst.OpenDlg("Legend/LegendDetailDlg", paramer);
    }

    private void ResultHandler(bool success, object result)
    {
        if (success)
        {
            // Merges the reply using the current server time, then redraws; a failed reply leaves
            // the list as it is.
            DBManager.inst.DB_Legend.UpdateDatas(result, NetServerTime.inst.ServerTimestamp);
            Refresh();
        }
    }

    private void Clear()
    {
        // Each cell is reset before it goes back to the pool, so reused cells start blank.
        for (int i = 0; i < lstItemUI.Count; i++)
        {
            lstItemUI[i].Clear();
            m_ItemPool.Release(lstItemUI[i].gameObject);
        }

        lstItemUI.Clear();
    }

    private void Refresh()
    {
        Clear();

        List<LegendData> list = DBManager.inst.DB_Legend.GetTotalUnderRecruitLegends();
        title.text = ScriptLocalization.Get("hero_altar_uppercase_hero_chamber", true);
        var count = list.Count;
        list.Sort(new LengendSortRule());
        totalNum = DBManager.inst.DB_Legend.GetSlotNum();

        // More legends than slots gives a toast built from an English format string; exactly full
        // gives the slots full toast.
        if (count > totalNum)
        {
            string s = string.Format("You have {0} heroes,but only {1} slot!",count,totalNum);
            UIManager.inst.toast.Show( ScriptLocalization.Get(s,true), null, 3f, false);
        }
        else if(count == totalNum)
        {
            string s = ScriptLocalization.Get("toast_hero_slots_full", true);
            UIManager.inst.toast.Show(ScriptLocalization.Get(s, true), null, 3f, false);
        } 

        // One blank cell per slot, so empty slots show as empty cells.
        for (int i = 0; i < totalNum; i++)
        {
            GameObject go = m_ItemPool.AddChild(grid.gameObject);
            go.SetActive(true);

            LegendItem li = go.GetComponent<LegendItem>();
            li.Clear();
            li.HideContent();
            lstItemUI.Add(li);
        }

        int k = 0;
        // Cells are filled in sorted order, e.g. 5 legends and 8 slots leave 3 blank, and 10
        // legends with 8 slots show only the first 8 while the owned label still reads 10.
        foreach (LegendData value in list)
        {
            if (k < totalNum)
            {
                LegendItem li = lstItemUI[k++];
                li.LegendClickHandler = OnLegendItemClick;

                LegendInfo legendInfo = ConfigManager.inst.DB_Legend.GetLegendInfo(value.LegendID);
                li.SetData(value.LegendID);
            }
        }
        grid.Reposition();
        scroll.ResetPosition();

        ownLegend.text = count.ToString();
        totalLegend.text = totalNum.ToString();
    }

    public void OnAddBtnPressed()
    {
        // At max slots only a toast appears; otherwise the popup gets Refresh so the grid can
        // redraw after slots are bought.
        if (DBManager.inst.DB_Legend.IsMaxSlot())
        {
           UIManager.inst.toast.Show(ScriptLocalization.Get("legend_max_slot",true));       
        }
        else
        {
            GetMoreLegendDlg.GetMoreSlotDialogParamer paramer = new GetMoreLegendDlg.GetMoreSlotDialogParamer();
            paramer.RefreshHandler = Refresh;
            UIManager.inst.OpenPopup("GetMoreLegend", paramer);
        }
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.CloseDlg();

        // Cells go back to the pool after the dialog closes.
        Clear();
    }
}
