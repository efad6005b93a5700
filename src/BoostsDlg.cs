/*
 * Shows the player's boost totals split into tabs, with one pooled row per benefit key. OnCreate
 * wires the tabs and buttons and creates the row and breakdown pools. OnShow asks the server for
 * the benefits, seeds the currency label and listens for currency changes. When the reply arrives,
 * the first tab is built and benefit change events are subscribed, so each later change rebuilds
 * or removes just that key's row; OnClose removes both subscriptions. _cellMap is the shared
 * state: every allocated row stays in it until ClearBoostCells or DeleteBoostCell hands it back to
 * cellPool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using System.Globalization;
using UI;

public class BoostsDlg : Dialog 
{
    public PageTabsMonitor tabs;
    public UIScrollView cellsView;
    public UITable cellsList;
    public UIButton plusBtn;
    public UIButton backBtn;
    public UIButton closeBtn;
    public UILabel moneyLb;
    public BoostCellItem cellPrefab;
    public BoostItem itemPrefab;

    public GameObjectPool cellPool;
    public GameObjectPool itemPool;

    /// <summary>
    /// Holds the shown tab; it is cast to BoostsConst.BoostTabType to pick the key list, and
    /// OnTabClick compares against it to skip reselecting.
    /// </summary>
    private int _tabIndex = 0;
    /// <summary>
    /// One row per benefit key; Dictionary.Add throws on a repeated key, so a tab's key list must
    /// not repeat.
    /// </summary>
    private Dictionary<string, BoostCellItem> _cellMap = new Dictionary<string, BoostCellItem>();

	public void InitDialog()
    {
        InitElements();

        cellPool = new GameObjectPool();
        cellPool.Initialize(this.cellPrefab.gameObject, this.gameObject);
        itemPool = new GameObjectPool();
        itemPool.Initialize(this.itemPrefab.gameObject, this.gameObject);
    }

    private void OnDataLoaded()
    {
        ShowTab(0);
        // Subscribed only after the first build, so change events arrive once rows exist.
        DBManager.inst.DB_Local_Benefit.onDataChanged += OnBenefitDataChanged;
    }

    private void ShowTab(int tabIndex)
    {
        _tabIndex = tabIndex;
        tabs.SetCurrentTab(tabIndex, true);
        RefrashTab();
    }

    private void RefrashTab()
    {
        // All rows of the previous tab go back to the pool before the new tab's keys are added.
        ClearBoostCells();
        foreach(string key in BoostsConst.BoostTypeDict[(BoostsConst.BoostTabType)_tabIndex])
        {
            BenefitInfo info = DBManager.inst.DB_Local_Benefit.Get(key);
            AddBoostCell(BoostCellData.CreateFromInfo(key, info));
        }
        // OnRepostionFinish unhooks itself, so the scroll reset runs once per rebuild.
        cellsList.onReposition += OnRepostionFinish;
        cellsList.repositionNow = true;
    }

    private void OnRepostionFinish()
    {
        cellsView.ResetPosition();
        cellsView.gameObject.SetActive(false);
        cellsView.gameObject.SetActive(true);

        cellsList.onReposition -= OnRepostionFinish;
    }

    private void InitElements()
    {
        tabs.onTabSelected += OnTabClick;
        backBtn.onClick.Add(new EventDelegate(OnBackBtnClick));
        closeBtn.onClick.Add(new EventDelegate(OnCloseBtnClick));
    }

    private void AddBoostCell(BoostCellData data)
    {
        var go = cellPool.Allocate();
        var item = go.GetComponent<BoostCellItem>();
        // Each row receives the shared breakdown pool and the scroll view and table it sits in.
        item.Init(itemPool, cellsView, cellsList);
        item.SetData(data);
        // Setting parent keeps the world transform, so the local scale is reset to 1 afterwards.
        item.transform.parent = cellsList.transform;
        item.transform.localScale = new Vector3(1, 1, 1);
        _cellMap.Add(data.key, item);
    }

    /// <summary>
    /// Unknown keys are ignored; Release runs on the row before its object returns to cellPool.
    /// </summary>
    private void DeleteBoostCell(string key)
    {
        BoostCellItem item;
        if(_cellMap.TryGetValue(key, out item))
        {
            item.Release();
            cellPool.Release(item.gameObject);
            _cellMap.Remove(key);
        }
    }

    /// <summary>
    /// Only rows of the current tab react; a key whose total drops to 0 loses its row instead of
    /// being rebuilt.
    /// </summary>
    private void UpdateBoostCell(string key)
    {
        BoostCellItem item;
        if(_cellMap.TryGetValue(key, out item))
        {
            DB.BenefitInfo info = DBManager.inst.DB_Local_Benefit.Get(key);
            if (info.total != 0)
            {
                item.SetData(BoostCellData.CreateFromInfo(key, info));
            }
            else
            {
                DeleteBoostCell(key);
            }
        }
    }

    private void ClearBoostCells()
    {
        foreach(BoostCellItem item in _cellMap.Values)
        {
            item.Release();
            cellPool.Release(item.gameObject);
        }
        _cellMap.Clear();
    }

    private void OnCloseBtnClick()
    {
        UIManager.inst.CloseDlg();
    }

    private void OnBackBtnClick()
    {
        UIManager.inst.BackToPreDlg();
    }

    private void OnTabClick(int index)
    {
        if (_tabIndex != index)
        {
            ShowTab(index);
        }
    }

    private void RequestBenefitData()
    {
        var port = MessageHub.inst.GetPortByAction("player:loadUserBenefits");
        Hashtable request = new Hashtable();
        request["uid"] = PlayerData.inst.uid;
        request["city_id"] = PlayerData.inst.cityId;
        port.SendRequest(request, OnBenefitDataLoaded);
    }

    private void OnBenefitDataLoaded(bool result, object arg)
    {
        OnDataLoaded();
    }

    private void OnPlayerStatChanged(Events.PlayerStatChangedArgs ev)
    {
        if (ev.Stat == Events.PlayerStat.Currency)
        {
            // Formats with group separators and no decimals, e.g. 1234567 becomes 1,234,567.
            moneyLb.text = ev.NewValue.ToString("N0", CultureInfo.InvariantCulture);
        }
    }

    private void OnBenefitDataChanged(string key)
    {
        UpdateBoostCell(key);
    }

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);
        InitDialog();
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        RequestBenefitData();
        // Fills the label with the current currency at once; the old value 0 plays no part, since
        // only NewValue is read.
        OnPlayerStatChanged(new Events.PlayerStatChangedArgs(Events.PlayerStat.Currency, 0, GameEngine.Instance.PlayerData.hostPlayer.Currency));
        GameEngine.Instance.events.onPlayerStatChanged += OnPlayerStatChanged;
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // Undoes the subscriptions made in OnDataLoaded and OnShow.
        DBManager.inst.DB_Local_Benefit.onDataChanged -= OnBenefitDataChanged;
        GameEngine.Instance.events.onPlayerStatChanged -= OnPlayerStatChanged;
    }
}
