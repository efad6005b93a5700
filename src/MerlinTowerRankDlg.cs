/*
 * Shows a paged leaderboard that is fetched once each time the dialog opens. OnOpen sends a
 * leaderboard request. Its callback fills in the player's own entry, the full rank list and the
 * expiry timestamp, then computes the page count and draws both the own-rank labels and the
 * current page. The paging buttons move _currentPageIndex between 1 and _totalPageCount and
 * redraw, recycling row objects through a pool. A per-second event, subscribed in OnOpen and
 * removed in OnClose, keeps the countdown to the expiry time current.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UI;
using I2.Loc;
using Elements.Assets;
using System;
using UnityEngine;

public class MerlinTowerRankDlg : Dialog
{
    /// <summary>
    /// Rows per page; it is also the divisor for the page count and the stride for each page's
    /// start index.
    /// </summary>
    private const int pageNum = 10;

    [SerializeField] private UILabel _title;
    [SerializeField] private UILabel _remainTime;
    [SerializeField] private UILabel _labelNoRank;
    [SerializeField] private UILabel _labelYourRank;
    [SerializeField] private UILabel _labelYourRankPrefix;
    [SerializeField] private UILabel _labelNoYourRank;
    [SerializeField] private UILabel _labelRankPageText;
    [SerializeField] private UIScrollView _scrollView;
    [SerializeField] private UITable _table;
    [SerializeField] private GameObject _itemPrefab;

    private int _groupId;
    private MerlinTrialsPayload.RankData _selfRankData;
    /// <summary>
    /// Rows shown on the current page, keyed by their 0-based position within that page (0 to
    /// pageNum-1).
    /// </summary>
    private Dictionary<int, MerlinTrialsRankSlot> _itemDict = new Dictionary<int, MerlinTrialsRankSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();
    private List<MerlinTrialsPayload.RankData> _rankDataList = new List<MerlinTrialsPayload.RankData>();
    /// <summary>
    /// 1-based page number that never drops below 1, even when there are no pages, which is why
    /// UpdateUI clamps the value it displays.
    /// </summary>
    private int _currentPageIndex = 1;
    private int _totalPageCount = 0;
    /// <summary>
    /// Server timestamp at which the board expires, read from "expires"; a value that is present
    /// but not an integer makes TryParse store 0, so the countdown shows "0".
    /// </summary>
    private int _refreshTime;
    
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // The pool must be ready before the request callback asks it for rows.
        _itemPool.Initialize(_itemPrefab, _table.gameObject);
        _title.text = Utils.XLAT("tower_ranking_title");

        //从服务器获取数据
        MessageHub.inst.GetPortByAction("magicTower:getLeaderboard").SendRequest(null, (ret, data) => {
            if (ret)
            {
                var rootInfo = data as Hashtable;
                if (rootInfo != null)
                {
                    if (rootInfo.ContainsKey("expires"))
                    {
                        var timeStr = rootInfo["expires"].ToString();
                        int.TryParse(timeStr, out _refreshTime);
                    }

                    if (rootInfo.ContainsKey("me"))
                    {
                        var selfInfo = rootInfo["me"] as Hashtable;
                        if (selfInfo != null)
                        {
                            _selfRankData = new MerlinTowerRankData(selfInfo);
                        }
                    }

                    if (rootInfo.ContainsKey("rank"))
                    {
                        var rankList = rootInfo["rank"] as ArrayList;
                        if (rankList != null)
                        {
                            for (var i = 0; i < rankList.Count; i++)
                            {
                                var rankInfo = rankList[i] as Hashtable;
                                if (rankInfo != null)
                                {
                                    _rankDataList.Add(new MerlinTowerRankData(rankInfo));
                                }
                            }
                        }
                    }
                }
                // Example: 23 entries give 23/10 = 2.3, which rounds up to 3 pages; 0 entries give
                // 0 pages.
                _totalPageCount = Mathf.CeilToInt(_rankDataList.Count / (float)pageNum);
                UpdateSelfUI();
                UpdateUI();
            }
        });

        _labelRankPageText.text = "0/0";
        // Process then runs every second while the dialog is open; OnClose removes the same
        // handler.
        Oscillator.Instance.secondEvent += Process;
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        _selfRankData = null;
        _rankDataList.Clear();
        _currentPageIndex = 1;
        Oscillator.Instance.secondEvent -= Process;
        ClearData();
    }

    public void OnPreviousClick()
    {
        if (_currentPageIndex <= 1)
            return;
        _currentPageIndex--;
        UpdateUI();
    }

    public void OnNextClick()
    {
        // With 0 pages the index (1) is already at least 0, so Next does nothing.
        if (_currentPageIndex >= _totalPageCount)
            return;
        _currentPageIndex++;
        UpdateUI();
    }

    /// <summary>
    /// Shows the rank number with its prefix when the response held a "me" entry; otherwise only
    /// the no-rank label is shown.
    /// </summary>
    void UpdateSelfUI()
    {
        if (_selfRankData != null)
        {
            _labelYourRank.text = _selfRankData.rank.ToString();
        }
        NGUITools.SetActive(_labelYourRankPrefix.gameObject, _selfRankData != null);
        NGUITools.SetActive(_labelYourRank.gameObject, _selfRankData != null);
        NGUITools.SetActive(_labelNoYourRank.gameObject, _selfRankData == null);
    }

    void Process(int time)
    {
	    // Non-positive once the expiry has passed or when no expiry was parsed (0), which sends
	    // the display to "0".
	    var timeDiff = _refreshTime - NetServerTime.inst.ServerTimestamp;

    	if (timeDiff > 0)
    	{
    		var dayShop = Utils.FormatTime(timeDiff, true, true, true);
            _remainTime.text = Utils.XLAT("event_finishes_num",1, dayShop);
    	}
    	else
    	{
    		_remainTime.text = "0";
    	}
    }

    void UpdateUI()
    {
        // With no entries, page 1 exceeds 0 pages, so the label reads "0/0" rather than "1/0".
        _labelRankPageText.text = string.Format("{0}/{1}", _currentPageIndex > _totalPageCount ? _totalPageCount : _currentPageIndex, _totalPageCount);

        //缓存原有的物体到pool中
        ClearData();

        //生成新的排行条目
        int startIndex = (_currentPageIndex - 1) * pageNum;
        for (var i = 0; i < pageNum; i++)
        {
            if (i + startIndex < _rankDataList.Count)
            {
                var slot = GenerateSlot(_rankDataList[i + startIndex]);
                // Keys restart at 0 on every page; Add does not meet duplicates only because
                // ClearData emptied the dictionary above.
                _itemDict.Add(i, slot);
            }
            else
                break;
        }
        Reposition();

        //空榜单判断
        NGUITools.SetActive(_labelNoRank.gameObject, _rankDataList.Count <= 0);
    }

    /// <summary>
    /// Hides every shown row and releases it to the pool, then empties the dictionary so the next
    /// page can reuse keys 0 and up.
    /// </summary>
    void ClearData()
    {
        foreach (var pair in _itemDict)
        {
            var item = pair.Value.gameObject;
            item.SetActive(false);
            _itemPool.Release(item);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    void Reposition()
    {
        // Lays out the newly added rows immediately, then scrolls the view back to its start.
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    /// <summary>
    /// Takes a row from the pool as a child of the table, activates it and fills it from one rank
    /// entry; the caller records it in _itemDict.
    /// </summary>
    MerlinTrialsRankSlot GenerateSlot(MerlinTrialsPayload.RankData rankData)
    {
        var child = _itemPool.AddChild(_table.gameObject);
        child.SetActive(true);
        var slot = child.GetComponent<MerlinTrialsRankSlot>();
        slot.SetData(rankData);
        return slot;
    }
}
