/*
 * Shows the kingdom ranking as a paged list in a UIWrapContent. OnShow starts loading page 1 and
 * listens for the end of drags; dragging past the bottom by more than 50 units loads the next page
 * when no load is running and the rank data reports more. The load callback only sets _uiDirty on
 * success, and Update rebuilds the list on the next frame. _loadRankDataCoroutine being non-null
 * serves as the "load in progress" mark.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UI;

public class PeakednessBattleKingdomRankDlg : Dialog
{
    #region setting

    [SerializeField] protected UIScrollView _scrollView = null;
    [SerializeField] protected UIWrapContent _wrapContent = null;
    [SerializeField] protected UIViewport _viewport = null;
    [SerializeField] protected GameObject _rootLoading = null;

    #endregion

    #region data

    /// <summary>
    /// Set by the load callback and consumed in Update, so the rebuild runs in the frame loop
    /// rather than inside the callback.
    /// </summary>
    protected bool _uiDirty;

    protected Coroutine _loadRankDataCoroutine;

    protected SpringPanel _springPanel;

    #endregion

    #region lifecycle

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        _viewport.sourceCamera = UIManager.inst.ui2DOverlayCamera;

        _uiDirty = false;

        _loadRankDataCoroutine = StartCoroutine(LoadRankDataCoroutine(1));

        _scrollView.onDragFinished += OnDragFinished;

        _rootLoading.SetActive(false);

        UpdateUI();
    }

    #endregion

    #region unity

    protected void Update()
    {
        if (_uiDirty)
        {
            _uiDirty = false;
            UpdateUI();
        }
    }

    #endregion

    #region func

    protected void OnDragFinished()
    {
        Bounds bounds = _scrollView.bounds;
        Vector3 constraint = _scrollView.panel.CalculateConstrainOffset(bounds.min, bounds.max);
        //修复只有向上或者向下拖动时也可能在另一个方向有越界（因为有回弹系数，不为0）
        if (!_scrollView.canMoveHorizontally)
        {
            constraint.x = 0f;
        }
        if (!_scrollView.canMoveVertically)
        {
            constraint.y = 0f;
        }
        // A vertical overshoot of more than 50 units below the list counts as a request for the
        // next page.
        if (constraint.y < -50)
        {
            if (_loadRankDataCoroutine == null)
            {
                PeakednessBattleRankData rankData = PeakednessBattlePayload.Instance.RankData;
                if (rankData.HaveMore)
                {
                    _rootLoading.SetActive(true);
                    // Scrolling and the spring are paused during a load, and the load's end
                    // turns scrolling back on, whatever its result.
                    _scrollView.enabled = false; 
                    _scrollView.DisableSpring();
                    _loadRankDataCoroutine = StartCoroutine(LoadRankDataCoroutine(rankData.CurrentPage + 1));
                }
            }
        }
    }

    protected IEnumerator LoadRankDataCoroutine(int pageIndex)
    {
        Logger.Log(Color.yellow, "LoadRankDataCoroutine（{0}）", pageIndex);
        bool loadComplete = false;
        PeakednessBattlePayload.Instance.LoadRankData(pageIndex, (bool result) =>
        {
            if (result)
            {
                _uiDirty = true;
            }
            loadComplete = true;
        });
        // Waits one frame at a time until the payload invokes the callback, whether it succeeded
        // or not.
        while (!loadComplete)
        {
            yield return null;
        }
        // Cleared on both success and failure, so a failed page can be requested again by dragging
        // again.
        _loadRankDataCoroutine = null;
        _rootLoading.SetActive(false);
        _scrollView.enabled = true;
    }

    protected void UpdateUI()
    {
        PeakednessBattleRankData rankData = PeakednessBattlePayload.Instance.RankData;
        List<PeakednessBattleKingdomData> list = rankData.AllKingdomData;
        _wrapContent.cullContent = false;
        _wrapContent.maxIndex = 0;
        // Wrap indices run from -Count to 0 and are negated into list positions, so real index -3
        // shows list[3] as rank 4; index -Count lands one past the end and that item is hidden.
        _wrapContent.minIndex = -list.Count;
        _wrapContent.onInitializeItem = (GameObject go, int index, int realIndex) =>
           {
               realIndex = -realIndex;
               PeakednessBattleKingdomRankItem item = go.GetComponent<PeakednessBattleKingdomRankItem>();
               if (realIndex >= 0 && realIndex < list.Count)
               {
                   PeakednessBattleKingdomData data = list[realIndex];
                   item.SetData(data, realIndex + 1);
                   NGUITools.SetActive(go, true);
               }
               else
               {
                   NGUITools.SetActive(go, false);
               }
           };
        // Only the first page re-sorts and resets the scroll position; later pages keep the
        // current view so the new rows appear below it.
        if (rankData.CurrentPage <= 1)
        {
            _wrapContent.SortBasedOnScrollMovement();
            _scrollView.ResetPosition();
        }
        _wrapContent.SetFirstTime(true);
        _wrapContent.WrapContent();
        _wrapContent.SetFirstTime(false);

        _rootLoading.SetActive(false);
        _scrollView.enabled = true;
    }

    #endregion
}
