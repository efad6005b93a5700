/*
 * Shows a Merlin trials leaderboard for either one trial group or the overall total, ten entries
 * per page. OnOpen reads the type and group from its parameter, sets the headings, then requests
 * the board. The reply fills the player's own entry and the ranked list, sets the page count and
 * draws the first page. The previous and next buttons move the page index and redraw. Row objects
 * come from a pool parented to the table and are released before each redraw and on close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class MerlinTrialsRankDlg : Dialog
{
    public class Parameter : Dialog.DialogParameter
    {
        public RankType rankType;
        public long groupId;
    }

    public enum RankType
    {
        SINGLE,
        TOTAL
    }

    [SerializeField]
    private UILabel _labelNoRank;
    [SerializeField]
    private UILabel _labelRankTitle;
    [SerializeField]
    private UILabel _labelCompleteNumber;
    [SerializeField]
    private UILabel _labelLostNumber;
    [SerializeField]
    private HelpBtnComponent _helpButtonComponent;
    [SerializeField]
    private UILabel _labelYourRank;
    [SerializeField]
    private UILabel _labelYourRankPrefix;
    [SerializeField]
    private UILabel _labelNoYourRank;
    [SerializeField]
    private UILabel _labelRankPageText;
    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UITable _table;
    [SerializeField]
    private GameObject _itemPrefab;


    private long _groupId;

    /// <summary>
    /// Stays TOTAL when the dialog opens without a Parameter.
    /// </summary>
    private RankType _rankType = RankType.TOTAL;

    /// <summary>
    /// The slots on screen, keyed by position on the page (0 to 9), so that ClearData can release
    /// them.
    /// </summary>
    private Dictionary<int, MerlinTrialsRankSlot> _itemDict = new Dictionary<int, MerlinTrialsRankSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();
    private List<MerlinTrialsPayload.RankData> _rankDataList = new List<MerlinTrialsPayload.RankData>();
    private MerlinTrialsPayload.RankData _selfRankData;
    /// <summary>
    /// One-based page index; OnClose puts it back to 1.
    /// </summary>
    private int _currentPageIndex = 1;
    private int _totalPageCount;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Parameter param = orgParam as Parameter;
        if (param != null)
        {
            _rankType = param.rankType;
            _groupId = param.groupId;
        }
        // The pool must be ready before any slot is generated, which first happens in the reply
        // callback.
        _itemPool.Initialize(_itemPrefab, _table.gameObject);

        ShowMainContent();

        Hashtable data = new Hashtable();;
        // SINGLE sends the group id as a string, and TOTAL sends "total".
        data.Add("groupId", _rankType == RankType.TOTAL ? "total" : _groupId.ToString());
        // The reply arrives later and appends to _rankDataList, which only OnClose empties.
        MessageHub.inst.GetPortByAction("Merlin:getLeaderBoard").SendRequest(data, (bool ret, object data_l) =>
        {
            if (ret)
            {
                if (data_l is Hashtable)
                {
                    Hashtable hash = data_l as Hashtable;
                    if (hash.ContainsKey("me"))
                    {
                        Hashtable selfData = hash["me"] as Hashtable;
                        if (selfData != null)
                        {
                            _selfRankData = new MerlinTrialsPayload.RankData(selfData);
                        }
                    }

                    if (hash.ContainsKey("rank"))
                    {
                        ArrayList rankData = hash["rank"] as ArrayList;
                        if (rankData != null)
                        {
                            for (int i = 0; i < rankData.Count; i++)
                            {
                                var _rankData = rankData[i] as Hashtable;
                                if (_rankData != null)
                                {
                                    _rankDataList.Add(new MerlinTrialsPayload.RankData(_rankData));
                                }
                            }
                        }
                    }
                }
                // For example, 23 entries give ceil(2.3) = 3 pages, and an empty list gives 0.
                _totalPageCount = Mathf.CeilToInt(_rankDataList.Count / 10f);

                UpdateSelfUI();

                UpdateUI();
            }
        }, true);

        //刷新翻页显示
        _labelRankPageText.text = "0/0";
    }

    /// <summary>
    /// Clears the list, the self entry and the page so the next open starts at page 1. Without
    /// this, the next reply would append to the old entries. Shown slots then go back to the pool.
    /// </summary>
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        _selfRankData = null;
        _rankDataList.Clear();
        _currentPageIndex = 1;
        ClearData();
    }

    public void OnPreviousClick()
    {
        if (_currentPageIndex <= 1)
        {
            return;
        }
        _currentPageIndex--;
        UpdateUI();
    }

    public void OnNextClick()
    {
        // With no entries the page count is 0, so this returns at once.
        if (_currentPageIndex >= _totalPageCount)
        {
            return;
        }
        _currentPageIndex++;
        UpdateUI();
    }

    private void ShowMainContent()
    {
        // SINGLE titles take the group's localized name as parameter "0". If the group is missing,
        // the title keeps its previous text.
        if (_rankType == RankType.SINGLE)
        {
            MerlinTrialsGroupInfo groupInfo = ConfigManager.inst.DB_MerlinTrialsGroup.Get(_groupId);
            if (groupInfo != null)
            {
                _labelRankTitle.text = ScriptLocalization.GetWithPara("trial_benefit_ranking",
                    new Dictionary<string, string>{
                    {"0",groupInfo.LocName}
                },
                    true);
            }
            _labelCompleteNumber.text = Utils.XLAT("trial_successes_ranking_subtitle");
            _labelLostNumber.text = Utils.XLAT("trial_highest_losses_ranking_subtitle");
        }
        else if (_rankType == RankType.TOTAL)
        {
            _labelRankTitle.text = Utils.XLAT("trial_total_ranking");
            _labelCompleteNumber.text = Utils.XLAT("trial_challenges_ranking_subtitle");
            _labelLostNumber.text = Utils.XLAT("trial_total_losses_ranking_subtitle");
        }
    }

    private void UpdateSelfUI()
    {
        if (_selfRankData != null)
        {
            _labelYourRank.text = _selfRankData.rank.ToString();
        }
       
        // The rank and its prefix show only when a self entry exists; otherwise the no-rank label
        // shows.
        NGUITools.SetActive(_labelYourRankPrefix.gameObject, _selfRankData != null);
        NGUITools.SetActive(_labelYourRank.gameObject, _selfRankData != null);
        NGUITools.SetActive(_labelNoYourRank.gameObject, _selfRankData == null);
    }

    private void UpdateUI()
    {
        // The page shown is clamped to the total, so with no entries the text reads "0/0" rather
        // than "1/0".
        _labelRankPageText.text = string.Format("{0}/{1}", (_currentPageIndex > _totalPageCount ? _totalPageCount : _currentPageIndex), _totalPageCount);

        ClearData();
        // Page 3 with 23 entries gives startIndex 20, so i 0 to 2 fill slots and indices 3 to 9
        // are skipped.
        for (int i = 0, startIndex = (_currentPageIndex - 1) * 10; i < 10; i++)
        {
            if (i + startIndex < _rankDataList.Count)
            {
                MerlinTrialsRankSlot slot = GenerateSlot(_rankDataList[i + startIndex]);

                _itemDict.Add(i, slot);
            }
        }

        Reposition();

        //在没有内容的情况下才显示
        NGUITools.SetActive(_labelNoRank.gameObject, _rankDataList.Count <= 0);
    }

    /// <summary>
    /// Hides and releases each shown slot, then empties the dictionary and calls the pool's Clear.
    /// </summary>
    private void ClearData()
    {
        foreach (KeyValuePair<int, MerlinTrialsRankSlot> pair in _itemDict)
        {
            GameObject go = pair.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    /// <summary>
    /// The table lays out its rows at once and the scroll view returns to its start, so each page
    /// opens at the top.
    /// </summary>
    private void Reposition()
    {
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    /// <summary>
    /// Takes an object from the pool under the table. The prefab must carry a MerlinTrialsRankSlot
    /// component.
    /// </summary>
    private MerlinTrialsRankSlot GenerateSlot(MerlinTrialsPayload.RankData rankData)
    {
        GameObject go = _itemPool.AddChild(_table.gameObject);
        go.SetActive(true);
        MerlinTrialsRankSlot newSlot = go.GetComponent<MerlinTrialsRankSlot>();
        newSlot.SetData(rankData);

        return newSlot;
    }
}
