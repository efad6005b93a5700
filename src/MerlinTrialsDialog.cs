/*
 * The main trials screen. It holds seven MerlinTrialElement tiles, one per day, in a scrolling
 * grid, under a header that shows the selected day's group, clear count and coin balance. OnOpen
 * builds the tiles from the pool, records a check-in and requests the status. When the status
 * arrives, today becomes the current index, each tile is fed data, and the view scrolls to today's
 * tile and selects it. OnShow and OnHide pair the subscription that keeps the coin label current.
 * OnClose disposes the tiles before clearing the pool.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class MerlinTrialsDialog : Dialog
{
    public UITexture _textureMerlinCoin;
    public UILabel _eventName;
    public UILabel _eventCompleteStatus;
    public UILabel _merlinCoinValue;
    public UIGrid _grid;
    public UIScrollView _scrollView;
    public MerlinTrialElement _template;

    /// <summary>
    /// The selected day. It is set to today when the status arrives and then changed by tile
    /// selection.
    /// </summary>
    private int _curIndex;
    private float _lastPositionX;

    private readonly GameObjectPool _pool = new GameObjectPool();
    private readonly List<MerlinTrialElement> _elements = new List<MerlinTrialElement>();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        // On the first show, before the status arrives, _curIndex is still 0, so the header shows
        // day 0 until then.
        base.OnShow(orgParam);
        DB.DBManager.inst.DB_User.onDataChanged += OnUserDataChanged;
        UpdateTrialInfo();
        UpdateCurrency();
    }

    public override void OnOpen(UIControler.UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        _pool.Initialize(_template.gameObject, _grid.gameObject);
        _template.gameObject.SetActive(false);
        InitUI();

        // Stores today's date as checked in before the status request is sent.
        MerlinTrialsHelper.inst.CheckIn();
        MerlinTrialsHelper.inst.RequestMerlinStatus(OnRequestCallback);
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
        DB.DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
    }

    public override void OnClose(UIControler.UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
        // Each tile is disposed so its effect and its second-tick handler are released before the
        // pool is cleared.
        for (int i = 0, size = _elements.Count; i < size; i++)
        {
            _elements[i].Dispose();
        }
        _elements.Clear();

        _pool.Clear();
        UIUtils.CleanGrid(_grid);
    }

    /// <summary>
    /// RequestMerlinStatus calls this only after a successful response has been decoded.
    /// </summary>
    private void OnRequestCallback()
    {
        _curIndex = (int)MerlinTrialsHelper.inst.Day;
        UpdateUI();
        FocusItem(_curIndex);
    }

    private void InitUI()
    {
        // The tile at position i shows day i, from 0 to 6.
        for (int i = 0; i < 7; i++)
        {
            GameObject go = _pool.AddChild(_grid.gameObject);
            MerlinTrialElement item = go.GetComponent<MerlinTrialElement>();
            _elements.Add(item);
        }
        _lastPositionX = 0f;
    }

    private void UpdateUI()
    {
        for (int i = 0; i < 7; i++)
        {
            MerlinTrialElement item = _elements[i];
            item.gameObject.SetActive(true);
            // Each tile gets fresh data, and only the tile for the current day is marked active.
            item.FeedData(new MerlinTrialElementData
            {
                day = i,
                active = i == _curIndex,
                rewardable = MerlinTrialsHelper.inst.IsRewardable(i),
                onSelectHandler = OnSelectHandler
            });
        }
        _grid.Reposition();
        UpdateTrialInfo();
        UpdateCurrency();
    }

    private void OnUserDataChanged(long uid)
    {
        // Only changes to the local player's record refresh the coin label.
        if (uid == PlayerData.inst.uid)
        {
            UpdateCurrency();
        }
    }

    private void UpdateCurrency()
    {
        _merlinCoinValue.text = PlayerData.inst.userData.MerlinCoin.ToString();
    }

    private void UpdateTrialInfo()
    {
        MerlinTrialsGroupInfo group = ConfigManager.inst.DB_MerlinTrialsGroup.GetByDay(_curIndex);
        if (group == null)
            return;
        _eventName.text = group.LocName;
        long completeNumber = MerlinTrialsHelper.inst.GetCompleteNumbers(_curIndex);
        _eventCompleteStatus.text = Utils.XLAT("trial_completed_num", "0", completeNumber);
        BuilderFactory.Instance.HandyBuild(_textureMerlinCoin, MerlinTrialsPayload.Instance.MerlinCoinImagePath, null, true, true);
    }

    /// <summary>
    /// The usable width is the panel width minus one cell, and a tile's offset is its x minus the
    /// clip offset. If the offset lies strictly inside that width, the tile is only selected.
    /// Otherwise the view scrolls by the overshoot. For example, with a 200 cell and an 800 panel
    /// the width is 600, and a tile at 1000 with offset 0 overshoots by 400, so the view moves
    /// -400. An offset of 0 or less scrolls by the offset itself.
    /// </summary>
    private void FocusItem(int index)
    {
        float cellWidth = _grid.cellWidth;
        float panelWidth = _scrollView.panel.width - cellWidth;
        float currIndexPositionX = _elements[index].transform.localPosition.x;
        float lastPositionX = _scrollView.panel.clipOffset.x;
        float deltaX = currIndexPositionX - lastPositionX;
        if (deltaX > 0 && deltaX < panelWidth)
        {
            OnSelectHandler(index);
            return;
        }
        float adjustValue = 0f;
        if (deltaX >= panelWidth)
        {
            adjustValue = deltaX - panelWidth;
        }
        if (deltaX <= 0)
        {
            adjustValue = deltaX;
        }
        _scrollView.MoveRelative(new Vector3(-adjustValue, 0, 0));
        OnSelectHandler(index);
    }

    /// <summary>
    /// Clears selection on every tile first. An out-of-range index therefore leaves no tile
    /// selected and _curIndex unchanged.
    /// </summary>
    private void OnSelectHandler(int index)
    {
        for (int i = 0, size = _elements.Count; i < size; i++)
        {
            _elements[i].SetSelected(false);
        }
        if (index < 0 || index >= _elements.Count)
        {
            return;
        }
        _elements[index].SetSelected(true);
        _curIndex = index;
        UpdateTrialInfo();
    }

    public void OnRedeemClick()
    {
        // Opens the shop dialog filtered to the Merlin trials shop group.
        var para = new DungeonAncientStoreDialog.Parameter();
        para.group = "merlin_trials_shop";
        UIManager.inst.OpenDlg("DragonKnight/DungeonAncientStoreDialog", para);
    }

    public void OnTotalRankClick()
    {
        UIManager.inst.OpenDlg("MerlinTrials/MerlinTrialsRankDlg",
            new MerlinTrialsRankDlg.Parameter() {
                rankType = MerlinTrialsRankDlg.RankType.TOTAL });
    }

    public void OnTrialsProgressClick()
    {
        UIManager.inst.OpenDlg("MerlinTrials/MerlinTrialsProgressDlg", null);
    }
}
