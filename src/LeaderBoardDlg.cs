/*
 * Leaderboard menu that builds nine pooled OptionItem rows in a grid, one per category index, each
 * set to the Kingdom board type. OnShow initializes the pool once and then rebuilds through
 * Refresh. Hiding, closing and going back all return rows to the pool.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;

public class LeaderBoardDlg : Dialog
{
    
    public GameObject itemTemplate;
    public GameObject itemRoot;
    public UILabel title;

    public UIGrid grid;
    public UIScrollView scroll;

    private bool m_Initialized = false;

    private GameObjectPool m_ItemPool = new GameObjectPool();
    private List<OptionItem> optItemUI = new List<OptionItem>();


    private void Clear()
    {
        for (int i = 0; i < optItemUI.Count; i++)
        {
            optItemUI[i].Clear();
            m_ItemPool.Release(optItemUI[i].gameObject);
        }
        optItemUI.Clear();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clear();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        if (!m_Initialized)
        {
            m_ItemPool.Initialize(itemTemplate, grid.gameObject);
            m_Initialized = true;

        }
        Refresh();
    }

    private void Refresh()
    {

        Clear();

        title.text = I2.Loc.ScriptLocalization.Get("leaderboards_uppercase_title", true);

        // Loop index i is the category each OptionItem receives, so indices 0 to 8 each get one
        // row.
        for (int i = 0; i < 9; i++)
        {
            GameObject obj = m_ItemPool.AddChild(grid.gameObject);
            obj.SetActive(true);
            OptionItem item = obj.GetComponent<OptionItem>();
            optItemUI.Add(item);
            item.SetInfo(i, RankBoardDlg.LeaderBoardType.Kingdom);
        }
        // The grid is laid out before the scroll view resets, so the reset sees the new rows'
        // positions.
        grid.Reposition();
        scroll.ResetPosition();
    }

    public void OnCloseBtnClicked()
    {
        Clear();
        UIManager.inst.CloseDlg();
    }

    public void OnBckBtnClicked()
    {
        Clear();
        UIManager.inst.BackToPreDlg();
    }
}
