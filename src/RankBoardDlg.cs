/*
 * Leaderboard entrance dialog that shows one row per category id. OnOpen fixes kingdom or world
 * scope from the parameter, defaulting to kingdom. Each OnShow lays out the side bars, returns old
 * rows to a pool, builds fresh rows for ids 0 to 8, and asks the server for all leaderboard
 * summaries with the method for that scope. RefreshData hands the reply to every row, and hiding,
 * closing or going back returns the rows to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJson;
using Newtonsoft.Json;
using UI;
using I2.Loc;

public class RankBoardDlg : Dialog {
    
    #region Static variables
	/// <summary>
	/// Width over height of 16:9, used as the default design ratio.
	/// </summary>
	private const float DEFAULT_DESIGN_RATIO=1.7777778f;
    #endregion

    #region Local variables

    public GameObject itemTemplate;
    public GameObject itemRoot;

    public UILabel title;

    public UIGrid grid;
    public UIScrollView scroll;

    [SerializeField] private UIPanel leftBar;
    [SerializeField] private UIPanel rightBar;

    /// <summary>
    /// Pool of row objects built from itemTemplate under the grid; initialized on the first show
    /// and reused afterwards.
    /// </summary>
    private GameObjectPool m_ItemPool = new GameObjectPool();
    private bool m_ItemPoolInitialized = false;
    
    List<RankEntranceItem> optItemUI = new List<RankEntranceItem>();

    /// <summary>
    /// Set after the first show so the scroll position is reset only once.
    /// </summary>
    private bool hasOpen = false;
	private float m_DesignResolutionRatio=DEFAULT_DESIGN_RATIO;
    #endregion

	public enum LeaderBoardType{
		Kingdom,
		World
	}

    #region Parameter
    public class Parameter : Dialog.DialogParameter
    {
        public LeaderBoardType LeaderBoardType=LeaderBoardType.Kingdom;
    }
    #endregion
    #region basic functions
    /// <summary>
    /// Each row is hidden and returned to the pool before the list is emptied. OnShow calls this
    /// before InitItems, so rows do not accumulate across shows.
    /// </summary>
    void Clear()
    {
        for (int i = 0; i < optItemUI.Count; i++)
        {
            optItemUI[i].Clear();
            m_ItemPool.Release(optItemUI[i].gameObject);
        }

        optItemUI.Clear();
    }
	private Parameter _Parameter;

	private float getAdjustValue()
	{
		float ratio= Screen.width / (float)Screen.height;
		float val=ratio/m_DesignResolutionRatio;
		
		if(ratio>=m_DesignResolutionRatio)
		{
			val=1;
		}
		
		if(val!= this.transform.localScale.x || val!= this.transform.localScale.y)
		{
			return val;
		}
		else
		{
			return 1;
		}
	}
    private void initBar()
    {
        UIPanel myUIPanel = this.scroll.gameObject.GetComponent<UIPanel>();

        UITexture myTexture = leftBar.gameObject.GetComponentInChildren<UITexture>();
        float textureWidth=myTexture.width;

        // Example with a panel 1000 wide and a texture 1200 wide: beginX is 500 - 600 = -100 and
        // width is 1200 - 500 = 700. Each bar then gets a 730-wide rect and a clip offset x of 100
        // - 350 = -250.
        float beginX = myUIPanel.width/2.0f - textureWidth/2.0f;
        float width = textureWidth - myUIPanel.width / 2.0f;
        float height = myUIPanel.height;
        

        leftBar.SetRect(0, 0, width + 30, height);

        leftBar.clipOffset = new Vector2(-beginX - width / 2.0f, myUIPanel.clipOffset.y);

        Vector2 uvTranslationVec = new Vector2(myTexture.transform.parent.localScale.x, myTexture.transform.parent.localScale.y);
        // The UV rect takes the parent's scale as its size and starts at 1 minus the x scale and
        // half the leftover y. A scale of 0.8 gives origin (0.2, 0.1): the right part of the
        // texture, centred vertically.
        Vector2 beginVec = new Vector2(1 - uvTranslationVec.x, (1 - uvTranslationVec.y) / 2.0f);


        myTexture.uvRect = new Rect(beginVec, uvTranslationVec);

        // The right bar reuses the left bar's size and clip offset; only the left bar's texture
        // gets the new UV rect.
        rightBar.SetRect(0, 0, width + 30, height);
        rightBar.clipOffset = new Vector2(-beginX - width / 2.0f, myUIPanel.clipOffset.y);

    }
	#endregion

	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		base.OnOpen (orgParam);
		// A missing or other-typed parameter falls back to a new Parameter, which means the
		// kingdom board.
		_Parameter=orgParam as Parameter ?? new Parameter();
	}

	public override void OnHide (UIControler.UIParameter orgParam)
	{
		base.OnHide (orgParam);
		Clear ();
	}

    public override void OnShow(UIControler.UIParameter orgParam)
    {
		base.OnShow (orgParam);

        initBar();

        if (!m_ItemPoolInitialized)
        {
            m_ItemPool.Initialize(itemTemplate, grid.gameObject);
            m_ItemPoolInitialized = true;
        }

        Clear();
		title.text = ScriptLocalization.Get("leaderboards_uppercase_title", true);
		InitItems();
		// Kingdom scope calls player:loadAllLeaderboard and world scope the ForGlobal variant;
		// either reply goes to RefreshData.
		var method=_Parameter.LeaderBoardType==LeaderBoardType.Kingdom?"player:loadAllLeaderboard":"player:loadAllLeaderboardForGlobal";

		MessageHub.inst.GetPortByAction(method).SendLoader(null, RefreshData);
    }
    Hashtable initData(bool result, object sourceData)
    {
        Hashtable sources = sourceData as Hashtable;
		// A failed call or a reply that is not a Hashtable gives null, which each row treats as
		// having no data.
		if (!result || null == sources) 
		{
			return null;
		}
        return sources;
    }
    void RefreshData(bool result, object oriData)
    {
        Hashtable sourceData=initData(result, oriData);
        foreach (var item in optItemUI)
        {
			// Every current row gets the whole reply together with the scope and picks out its own
			// part.
			item.SetInfo(sourceData, _Parameter.LeaderBoardType);
        }
    }

    void InitItems()
    {
        // Row ids come from the loop index, 0 to CATEGORY_MAX - 1.
        for (int i = 0; i < OptionItem.CATEGORY_MAX; i++)
        {
            GameObject gb = m_ItemPool.AddChild(grid.gameObject);
            gb.SetActive(true);

            RankEntranceItem it = gb.GetComponent<RankEntranceItem>();
            optItemUI.Add(it);
            it.InitItem(i);
        }
        grid.Reposition();
        if (!hasOpen)
        {
            // Only the first show resets the scroll; later shows keep the list where it was
            // scrolled.
            scroll.ResetPosition();
            hasOpen = true;
        }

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

	public void OnButtonWorldRankClicked()
	{
		// Opens a separate world-scope copy of this dialog through its own dialog key.
		var p = new Parameter{
			LeaderBoardType=LeaderBoardType.World
		};
		UIManager.inst.OpenDlg ("LeaderBoard/WorldLeaderRankBoardDlg", p, true, true, true);
	}
}
