/*
 * Lists every achievement as a row in a grid ordered by the priority of each record's state.
 * OnOpen builds one row per record and indexes the rows by achievement id and by group. It then
 * subscribes to the achievement store, so a created or changed record rebinds the row of its
 * group, and a removed record stops that row's refresh. A row that completes a claim asks for a
 * re-sort, which Update carries out on the next frame.
 */
using System;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class AchievementDlg : Dialog {
    public UILabel title;
    public UIGrid container;
    public UIScrollView scrollView;
    public AchievementItemRenderer itemPrefab;

    private bool _orderDirty = false;

    Dictionary<long, AchievementItemRenderer> items = new Dictionary<long, AchievementItemRenderer>();
    private Dictionary<long, long> group2itemId = new Dictionary<long, long>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        container.sorting = UIGrid.Sorting.Custom;
        container.onCustomSort += compare;
        UpdateUI();
        AddEventHandler();
        if(GooglePlayGameManager.FunctionEnabled)
        {
			GooglePlayGameManager.Instance.ReportAllAchievement() ;
        }

        // Drops any re-sort request left from an earlier opening, since UpdateUI has just
        // repositioned the grid.
        _orderDirty = false; 
    }

    /// <summary>
    /// Looks up each row's current record and compares the priorities of their states. Math.Sign
    /// turns the difference into -1, 0 or 1, so priorities 1 and 3 give -1 and the first row goes
    /// first.
    /// </summary>
    private int compare(Transform a, Transform b)
    {
        AchievementItemRenderer aa = a.gameObject.GetComponent<AchievementItemRenderer>();
        AchievementItemRenderer bb = b.gameObject.GetComponent<AchievementItemRenderer>();

        AchievementData aaa = DB.DBManager.inst.DB_Achievements.Get(aa.AchievementId);
        AchievementData bbb = DB.DBManager.inst.DB_Achievements.Get(bb.AchievementId);
        return Math.Sign(aaa.GetAchievementPriority(aaa.State) - bbb.GetAchievementPriority(bbb.State));
    }

    /// <summary>
    /// Only sets the flag, so several claims in one frame lead to a single reposition in Update.
    /// </summary>
    void ReSortItems()
    {
        _orderDirty = true;
    }

    void Update()
    {
        if(_orderDirty)
        {
            _orderDirty = false;
            container.Reposition();
            scrollView.ResetPosition();
        }
    }

    void UpdateUI()
    {
        var list = DB.DBManager.inst.DB_Achievements.GetTotalDatas();
        items.Clear();
        for (int i = 0; i < list.Count; i++)
        {
            GameObject go = NGUITools.AddChild(container.gameObject, itemPrefab.gameObject);
            NGUITools.SetActive(go, true);
            var item = go.GetComponent<AchievementItemRenderer>();
            item.SetData(list[i].AchievementId);
            item.OnResortHandler = ReSortItems;
            items.Add(list[i].AchievementId, item);
            // Add throws on a repeated key, so the list must hold one achievement per group and
            // one record per id.
            group2itemId.Add(item.GroupId, list[i].AchievementId);
        }
        container.Reposition();
        scrollView.ResetPosition();
    }
   
    void AddEventHandler()
    {
        DBManager.inst.DB_Achievements.onDataRemove += OnRemoveHandler;
        DBManager.inst.DB_Achievements.onDataCreated += OnAddHandler;
        DBManager.inst.DB_Achievements.onDataChanged += OnAddHandler;
    }

    void RemoveEventHandler()
    {
        DBManager.inst.DB_Achievements.onDataRemove -= OnRemoveHandler;
        DBManager.inst.DB_Achievements.onDataCreated -= OnAddHandler;
        DBManager.inst.DB_Achievements.onDataChanged -= OnAddHandler;
    }

    void OnRemoveHandler(long id)
    {
        if (items.ContainsKey(id))
        {
            var view = items[id];
            // Only stops the row's per-second refresh; the row stays in the grid.
            view.Clear();
        }
    }

    void OnAddHandler(long id)
    {
        var data = DB.DBManager.inst.DB_Achievements.Get(id);
        // Created and changed records both land here, and a group without a row is ignored. The
        // row keeps its original key, so if a row was built for id 101 and 102 arrives for the
        // same group, items[101] shows 102.
        if (group2itemId.ContainsKey(data.GroupId))
        {
            var itemAchievementId = group2itemId[data.GroupId];
            var view = items[itemAchievementId];
            view.SetData(id);
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        foreach (var view in items.Values)
        {
            view.Clear();
        }
        group2itemId.Clear();
        items.Clear();
        RemoveEventHandler();
    }

}
