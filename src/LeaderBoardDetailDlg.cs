/*
 * Detail leaderboard dialog. OnShow stores the request method and parameters from its parameter
 * object and picks a column header for the category. One request then goes out, from OnShow or, on
 * the first show, from Start. ResultHandler parses the ranks list, adds the viewer's own entry
 * when it is missing, sorts by rank and rebuilds one pooled LeaderDetailItem row per entry. Rows
 * go back to the pool on every rebuild and on close or back.
 */
using UnityEngine;
using UI;
using System.Collections.Generic;
using System.Collections;
using I2.Loc;

public class LeaderBoardDetailDlg : UI.Dialog
{
    public class LeaderBoardDetailDlgParamer : DialogParameter
    {
        public string headerTitle = "leaderboards_uppercase_score";
        public string tip = string.Empty;
        public int optItemID;
        public List<RankData> datas;
        public RankData current;
        public string title;
        public string method;
        public Hashtable param;
        public bool isShowKingdom; 
        public bool hideKingdomTitle;
    }

    private const string UP_ARROW_PATH = "Texture/LeaderboardIcons/icon_list_up";
    private const string DOWN_ARROW_PATH = "Texture/LeaderboardIcons/icon_list_down";

    public GameObject itemTemplate;
    public GameObject itemRoot;
    public UILabel titleLabel;
    public UITable tabel;

    public UILabel updownNum;
    public UITexture updownArrow;

    public UITexture IconTexture;

    public UILabel Name;
    public UILabel Fighting;
    public GameObject noJoinAllian;


    /// <summary>
    /// Guards the one-time pool setup in OnShow.
    /// </summary>
    private bool m_Initialized = false;

    private RankData currentData;

    private GameObjectPool m_ItemPool = new GameObjectPool();
    private List<LeaderDetailItem> leaderItem = new List<LeaderDetailItem>();
    private int lastRank = 0;
    private int currentRank = 0;

    /// <summary>
    /// Replaced by the entry count on every row rebuild.
    /// </summary>
    private int totalNum = int.Parse("10");
    private List<RankData> _datas;
    public UIDraggableCamera m_DraggableCamera;


    public UIDragCamera m_DragCamera;
    public UIViewport m_Viewport;
    static Vector3 SCROLL_RESET_POSITION = new Vector3(-0.004882813f, -24, 0);

    public UIWidget bar;
    public UIWidget backBt;
    public UIWidget closeBt;

    public UILabel tip;

    public UILabel myRank;
    public GameObject rankTip;


    public GameObject normalTitle;
    public GameObject dragonTitle;
    public GameObject levelTitle;
    public GameObject kingdomTitle;
    public UILabel myTip;
    public UILabel headerTitle;

    public UILabel emptyLabel;

    public UILabel customTipText;

    private string title;

    private string method = string.Empty;

    /// <summary>
    /// True once a request has gone out for the current parameters; OnShow resets it and Start
    /// checks it.
    /// </summary>
    private bool sendRequest = false;
    /// <summary>
    /// Set only in Start, and tells OnShow whether it may send the request itself.
    /// </summary>
    private bool init = false;

    private LeaderBoardDetailDlgParamer _param;

   

    private Hashtable reqParam = null;

    /// <summary>
    /// Filled by ParseData from "my_score" and appended to the category tip text.
    /// </summary>
    private long _myScore = 0;

    void Start()
    {
        // The scroll camera stays hidden until UpdateUI finds rows to show.
        m_DraggableCamera.gameObject.SetActive(false);
        init = true;
        // When OnShow ran before Start it stored the method but did not send, so the first request
        // goes out here.
        if (!sendRequest)
        {
            SendRequest(method, reqParam);
        }
    }

    /// <summary>
    /// Binds a pooled row to the entry at the absolute value of realIndex; CreateLegendItems passes
    /// each row's list position. The current parameter's kingdom flags go to the row.
    /// </summary>
    private void InitItemHandler(GameObject go, int wrapIndex, int realIndex)
    {
        LeaderDetailItem itemRenderer = go.GetComponent<LeaderDetailItem>();
        RankData data = _datas[Mathf.Abs(realIndex)];
        itemRenderer.SetData(data, _param.isShowKingdom, _param.hideKingdomTitle);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        m_DraggableCamera.gameObject.SetActive(false);
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        LeaderBoardDetailDlgParamer param = orgParam as LeaderBoardDetailDlgParamer;
        // Shown again without new parameters: the existing rows are kept and only the scroll
        // camera comes back. _datas must already hold an earlier result, or Count throws.
        if (param == null)
        {
            m_DraggableCamera.gameObject.SetActive(_datas.Count > 0);
            return;
        }
        _param = param;
        if (!m_Initialized)
        {
            // The pool clones itemTemplate under the table, so rows become children that
            // tabel.Reposition lays out.
            m_ItemPool.Initialize(itemTemplate, tabel.gameObject);
            m_Initialized = true;

        }

        if(myTip != null)
        {
            myTip.text = string.Empty;
        }
        m_Viewport.sourceCamera = UIManager.inst.ui2DCamera;
        m_DraggableCamera.gameObject.SetActive(false);
        title = param.title;
        // Cleared so that a Start that has not yet run still sends the request for these
        // parameters.
        sendRequest = false;
        reqParam = param.param;
        method = param.method;
        HideAllTitle();

        // Dragon-level and lord-level boards use the level header and stronghold uses its own.
        // Every other category uses the normal header, localized from headerTitle.
        switch (param.optItemID)
        {
            case OptionItem.CATEGORY_DRAGON_LEVEL:
            case OptionItem.CATEGORY_LORD_LEVEL:
                {
                    NGUITools.SetActive(dragonTitle, true);
                }
                break;
            case OptionItem.CATEGORY_STRONGHOLD:
                {
                    NGUITools.SetActive(levelTitle, true);
                }
                break;
            default:
                {
                    NGUITools.SetActive(normalTitle, true);
                    if (headerTitle != null)
                    {
                        headerTitle.text = I2.Loc.ScriptLocalization.Get(param.headerTitle, true);
                    }

                    if (myTip != null && !string.IsNullOrEmpty(param.tip))
                    {
                        // At this point _myScore still holds the previous response's value;
                        // UpdateUI rewrites this text once the new result arrives.
                        myTip.text = I2.Loc.ScriptLocalization.Get(param.tip, true) + " " + _myScore.ToString();
                    }
                }
                break;
        }

        if(kingdomTitle != null)
        {
            NGUITools.SetActive(kingdomTitle.gameObject, !param.hideKingdomTitle);
        }

        

        NGUITools.SetActive(noJoinAllian, false);
        // Before Start has run, init is false and Start sends instead, so each show issues one
        // request.
        if (init)
        {
            SendRequest(method, reqParam);
        }
        if (param.optItemID == OptionItem.CATEGORY_PLAYER_SACRIFICE_SCORE)
        {
            Dictionary<string, string> para = new Dictionary<string, string>();
            // The crystal name fills placeholder "0" of the localized reset description.
            para.Add("0", ValhallaPayload.Instance.SacrificeCrystalName);
            customTipText.text = I2.Loc.ScriptLocalization.GetWithPara("alliance_hero_hall_rankings_reset_description", para, true);
        }
        else
        {
            customTipText.text = string.Empty;
        }
    }

    private void HideAllTitle()
    {
        NGUITools.SetActive(normalTitle, false);
        NGUITools.SetActive(dragonTitle, false);
        NGUITools.SetActive(levelTitle, false);
    }

    private void SendRequest(string method, Hashtable param)
    {
        sendRequest = true;
        // The response comes back through ResultHandler.
        MessageHub.inst.GetPortByAction(method).SendRequest(param, ResultHandler, true);
    }

    private void ResultHandler(bool success, object result)
    {
        // A failed request leaves the previous rows and labels untouched.
        if (success)
        {
            _datas = ParseData(result as Hashtable);
            // Must follow ParseData: it appends the viewer's own entry to _datas when not already
            // listed, which is then sorted in with the others.
            currentData = GetCurrentRankData(result as Hashtable);

            _datas.Sort(CompareData);
            UpdateUI();
        }
    }

    private int CompareData(RankData a, RankData b)
    {
        // Ascending by rank; the appended own entry lands at its rank position.
        return a.Rank.CompareTo(b.Rank);
    }

    /// <summary>
    /// Reads the viewer's own entry from "mine" and returns null when that key is absent. UpdateUI
    /// then shows the no-rank notice. Alliance entries are matched by AllianceId and all others by
    /// UID. An entry not already listed is appended, so a top-10 list with the viewer at rank 57
    /// becomes 11 rows, with the viewer last after sorting.
    /// </summary>
    private RankData GetCurrentRankData(Hashtable sources)
    {
        if (!sources.ContainsKey("mine"))
        {
            return null;
        }

        RankData data = RankData.Parse(sources["mine"] as Hashtable);
        if (data != null)
        {
            bool listed = _datas.Exists(d => (d is AllianceRankData && data is AllianceRankData)
                ? ((AllianceRankData)d).AllianceId == ((AllianceRankData)data).AllianceId
                : d.UID == data.UID);
            if (!listed)
            {
                _datas.Add(data);
            }
            // Updates the viewer's rank label from the "mine" entry.
            myRank.text = data.Rank.ToString();
        }
        return data;
    }

    /// <summary>
    /// Builds one RankData per element of the "ranks" ArrayList, in response order. The rank label
    /// is set whenever an entry is the player's alliance (alliance entries) or the host player
    /// (other entries). A missing "ranks" key yields an empty list.
    /// </summary>
    private List<RankData> ParseData(Hashtable sources)
    {
        List<RankData> datas = new List<RankData>();
        if (sources != null && sources.ContainsKey("my_score") && sources["my_score"] != null)
        {

            string score = sources["my_score"].ToString();
            // A value that fails to parse leaves _myScore at 0, because TryParse writes the
            // default on failure.
            long.TryParse(score, out _myScore);
        }

        if (sources != null && sources.ContainsKey("ranks"))
        {
            ArrayList ranks = sources["ranks"] as ArrayList;
            for (int i = 0; i < ranks.Count; i++)
            {
                RankData data = RankData.Parse(ranks[i] as Hashtable);
                datas.Add(data);
                if (data is AllianceRankData)
                {
                    AllianceRankData adata = data as AllianceRankData;
                    if (adata.AllianceId == PlayerData.inst.allianceId)
                    {
                        myRank.text = data.Rank.ToString();
                    }
                }
                else
                {
                    if (data.UID == PlayerData.inst.hostPlayer.uid.ToString())
                    {
                        myRank.text = data.Rank.ToString();
                    }
                }
            }
        }
        return datas;
    }

    private RankData CreateRankData(Hashtable source)
    {
        RankData data = null;
        if (source.ContainsKey("alliance_id"))
        {
            AllianceRankData adata = new AllianceRankData();
            adata.AllianceId = Utils.TryParseLong(source, "alliance_id");
            adata.Lang = source["lang"].ToString();
            adata.Member = Utils.TryParseLong(source, "member");
			adata.Rank = Utils.TryParseLong(source, "rank");
            data = adata;
            if (adata.AllianceId == PlayerData.inst.allianceId)
            {
                myRank.text = data.Rank.ToString();
            }
        }
        else
        {
            PlayerRankData pdata = new PlayerRankData();
            if (source.ContainsKey("portrait") && source["portrait"] != null)
            {
				pdata.Portrait = Utils.TryParseLong(source, "portrait");
            }
            data = pdata;
        }
        if (source.ContainsKey("name") && source["name"] != null)
        {
            data.Name = source["name"].ToString();
        }
        data.Score = Utils.TryParseLong(source, "score");
        data.Rank = Utils.TryParseLong(source, "rank");
        if(source.ContainsKey("uid"))
        {
            data.UID = source["uid"].ToString();
        }

        if (data.UID == PlayerData.inst.uid.ToString())
        {
            myRank.text = data.Rank.ToString();
        }

        if (source.ContainsKey("tag"))
        {
            data.Tag = source["tag"].ToString();
            data.Symbol = Utils.TryParseLong(source, "symbol_code");
        }
        return data;
    }

    /// <summary>
    /// Each row releases its built textures before its object returns to the pool, and the tracking
    /// list is emptied so the next rebuild starts from zero rows.
    /// </summary>
    private void Clear()
    {
        for (int i = 0; i < leaderItem.Count; i++)
        {
            leaderItem[i].Clear();
            m_ItemPool.Release(leaderItem[i].gameObject);
        }
        leaderItem.Clear();
    }

    public override void OnClose(UI.UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        Clear();
        m_DraggableCamera.gameObject.SetActive(false);
    }

    private void UpdateUI()
    {
        titleLabel.text = title;
        // No own entry in the response: the not-joined panel and the no-rank notice show and the
        // rank tip hides.
        if (currentData == null)
        {
            NGUITools.SetActive(noJoinAllian, true);
            tip.text = ScriptLocalization.Get("leaderboards_no_rank_notice", true);
            NGUITools.SetActive(rankTip.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(noJoinAllian, false);
            NGUITools.SetActive(rankTip.gameObject, true);
        }

        if (_param != null && myTip != null && !string.IsNullOrEmpty(_param.tip))
        {
            myTip.text = I2.Loc.ScriptLocalization.Get(_param.tip, true) + " " + _myScore.ToString();
        }

        if(emptyLabel != null)
        {
            // The empty label shows only when the response had zero entries.
            NGUITools.SetActive(emptyLabel.gameObject, _datas.Count == 0);
        }

        CreateLegendItems();
		// The scroll camera goes back to its start offset before the table is laid out, so a
		// refresh opens at the top of the list.
		m_DraggableCamera.transform.localPosition = SCROLL_RESET_POSITION;
        tabel.Reposition();
        m_DraggableCamera.gameObject.SetActive(_datas.Count > 0);
        // Dragging is enabled only from four rows up; with three or fewer rows nothing can be
        // scrolled.
        m_DragCamera.enabled = _datas.Count >= 4;
    }

    /// <summary>
    /// Creates one pooled row per entry; old rows are released first so refreshes do not stack
    /// rows.
    /// </summary>
    private void CreateLegendItems()
    {
        Clear();
        totalNum = _datas.Count;

        for (int i = 0; i < totalNum; i++)
        {
            GameObject obj = m_ItemPool.AddChild(tabel.gameObject);
            // The name records the row's list position, e.g. "index=2".
            obj.name = "index=" + i;
            obj.SetActive(true);
            LeaderDetailItem item = obj.GetComponent<LeaderDetailItem>();
            Vector3 v3 = item.transform.localPosition;
            // Rows are placed 269 units apart going down: row 0 at y 0, row 2 at y -538.
            v3.y = -269 * i;
            obj.transform.localPosition = v3;
            InitItemHandler(obj, 0, i);
            leaderItem.Add(item);
        }
    }


    public void OnCloseBtnClicked()
    {
        // Rows are released before the dialog closes so the pool gets its objects back.
        Clear();
        UIManager.inst.CloseDlg();
    }

    public void OnBckBtnClicked()
    {
        Clear();
        UIManager.inst.BackToPreDlg();
    }
}
