/*
 * Shows the alliance's activity log one category at a time. Opening the popup or tapping a tab
 * calls Load, which records the category, drops the current rows and asks the server for that
 * category's entries. The reply clones the hidden feed template once per entry and tags each row
 * with the category. It shows the empty tip when no row was built. _category and _rows are the
 * shared state. ClearRows runs on every load, again when a reply lands, and on hide, so rows never
 * pile up across tabs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

/// <summary>
/// The alliance log ("Alliance/AllianceLogPopup") in three tabs, the categories of
/// AllianceLogManager.CategoryMap: 0 members, 1 events, 2 battles. Each tab loads its entries with
/// "Alliance:loadAllianceDynamicByCategory" (a list of {"type", "data", "time", "pos"}) and shows
/// them as AllianceFeedComponent rows, newest first as the server sends them.
/// </summary>
public class AllianceLogPopup : Popup
{
    public const int CATEGORY_MEMBER = 0;
    public const int CATEGORY_EVENT = 1;
    public const int CATEGORY_BATTLE = 2;

    public UIScrollView scrollView;
    public UITable table;
    public AllianceFeedComponent feedTemplate;
    public UILabel emptyTip;

    private readonly List<AllianceFeedComponent> _rows = new List<AllianceFeedComponent>();
    /// <summary>
    /// Kept across showings, so reopening the popup returns to the last tab viewed; the first
    /// showing starts on members.
    /// </summary>
    private int _category = CATEGORY_MEMBER;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The template stays inactive so it only serves as a source for clones and never shows as
        // a row itself.
        feedTemplate.gameObject.SetActive(false);
        Load(_category);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearRows();
    }

    public void OnMemberTabClick()
    {
        Load(CATEGORY_MEMBER);
    }

    public void OnEventTabClick()
    {
        Load(CATEGORY_EVENT);
    }

    public void OnBattleTabClick()
    {
        Load(CATEGORY_BATTLE);
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    private void Load(int category)
    {
        // Set before the request goes out so the callback can compare it with the category it was
        // sent for.
        _category = category;
        ClearRows();
        emptyTip.gameObject.SetActive(false);
        Hashtable postData = new Hashtable();
        postData["alliance_id"] = PlayerData.inst.allianceId;
        postData["category"] = category;
        MessageHub.inst.GetPortByAction("Alliance:loadAllianceDynamicByCategory").SendRequest(postData, (bool ret, object data) =>
        {
            // A late answer for a tab the player has left is dropped.
            if (!ret || this == null || !IsShown || _category != category)
                return;
            // Cleared again because two taps on the same tab send two requests whose replies both
            // pass the category check; without this the rows would double.
            ClearRows();
            ArrayList list = data as ArrayList;
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    Hashtable entry = list[i] as Hashtable;
                    // Entries that are not tables are skipped, so fewer rows than list.Count can
                    // appear.
                    if (entry == null)
                        continue;
                    GameObject go = NGUITools.AddChild(table.gameObject, feedTemplate.gameObject);
                    go.SetActive(true);
                    AllianceFeedComponent row = go.GetComponent<AllianceFeedComponent>();
                    row.logType = category;
                    row.FeedData<AllianceFeedComponentData>(entry);
                    _rows.Add(row);
                }
            }
            emptyTip.gameObject.SetActive(_rows.Count == 0);
            table.Reposition();
            scrollView.ResetPosition();
        }, true);
    }

    private void ClearRows()
    {
        for (int i = 0; i < _rows.Count; i++)
        {
            // Hidden at once because Destroy only takes effect at the end of the frame.
            _rows[i].gameObject.SetActive(false);
            Object.Destroy(_rows[i].gameObject);
        }
        _rows.Clear();
    }
}
