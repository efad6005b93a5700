/*
 * Lays out the revenge entries as rows under a grid and reuses the row objects across refreshes.
 * SetData hides the old rows, fills one row per entry with alternating backgrounds, then
 * repositions the grid and resets the scroll view. Clear hides every row so that GetItem can hand
 * it out again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MerlinTowerWarRevengeList : MonoBehaviour
{
    public MerlinTowerWarRevengeItem itemTemplate;
    public UIGrid tabel;
    public UIScrollView scrollView;

    private GameObjectPool _pool = new GameObjectPool();

    private List<MerlinTowerWarRevengeItem> _totals = new List<MerlinTowerWarRevengeItem>();

    public Action<long, bool> OnItemClick;

    public Action OnCloseLogPopup;

    private bool _flag;

    public void SetData(List<MerlinTowerWarLogRevengeData> list)
    {
        Clear();
        // The grid stays inactive while rows are filled and is repositioned once they are all in
        // place.
        tabel.gameObject.SetActive(false);
        for (int i = 0; i < list.Count; i++)
        {
            MerlinTowerWarRevengeItem item = GetItem();
            // Callbacks are set on every fill because a row's Clear removes its selection
            // callback.
            item.OnItemSelected = OnItemClick;
            item.OnCloseLogPopup = OnCloseLogPopup;
            item.SetData(list[i]);
            // Even indices get the background, so rows 0, 2 and 4 are shaded while rows 1 and 3
            // are not.
            item.SetBackageGround(i % 2 == 0);
        }
        tabel.gameObject.SetActive(true);
        tabel.repositionNow = true;
        tabel.Reposition();
        scrollView.gameObject.SetActive(true);
        scrollView.ResetPosition();
    }

    public void SelectedAll(bool selected)
    {
        for (int i = 0; i < _totals.Count; i++)
        {
            MerlinTowerWarRevengeItem item = _totals[i];
            // This also reaches hidden rows, since the loop walks every row ever created.
            item.Selected = selected;
        }
    }

    private MerlinTowerWarRevengeItem GetItem()
    {
        // A hidden row in _totals is reused first; a new child is added only when none is free.
        for (int i = 0; i < _totals.Count; i++)
        {
            if (!_totals[i].gameObject.activeSelf)
            {
                _totals[i].gameObject.SetActive(true);
                return _totals[i];
            }
        }
        GameObject go = NGUITools.AddChild(tabel.gameObject,itemTemplate.gameObject);
        go.SetActive(true);
        MerlinTowerWarRevengeItem item = go.GetComponent<MerlinTowerWarRevengeItem>();
        _totals.Add(item);
        return item;
    }

    public void Clear()
    {
        for (int i = 0; i < _totals.Count; i++)
        {
            _totals[i].Clear();
            _totals[i].gameObject.SetActive(false);
        }
        scrollView.gameObject.SetActive(false);
    }

    public void Dispose()
    {
        Clear();
        _pool.Clear();
    }
}
