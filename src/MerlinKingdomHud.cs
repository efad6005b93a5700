/*
 * Drives the mine-field screen: it shows one page of nine mine tiles, the player's troop and timer
 * status, and the entry points to the quick-occupy, shop and log popups. OnShow records the tile
 * slot positions, subscribes to server pushes, item changes and a once-per-second tick, builds the
 * tile objects and asks the payload for a page; OnHide undoes all of that. Network handlers only
 * raise the _tilesDirty, _uiDirty and _needShowBattleResult flags, and Update applies them on the
 * next frame by reading the shared MerlinTowerPayload singleton. Page navigation disables its own
 * controls while a request is out, and UpdateTiles turns them back on from the returned page data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;

public class MerlinKingdomHud : UI.Hud
{
    /// <summary>
    /// Tiles per page; CreateTiles, RandomPositionsForTiles and the page arithmetic in OnShow all
    /// assume this value, and UpdateTiles repeats it as a literal.
    /// </summary>
    private const int MAX_TILE_PER_PAGE = 9;
    private const int START_PAGE_INDEX = 1;

    /// <summary>
    /// Everything from here to _slider is assigned in the Unity inspector; nothing in this class
    /// assigns these fields.
    /// </summary>
    [SerializeField] private MerlinTowerSystem _merlinTowerSystem = null;
    [SerializeField] private MerlinMarchSlotItem _marchSlotItem = null;
    [SerializeField] private UIInput _inputPageIndex = null;
    [SerializeField] private UITexture _textureBackground = null;
    [SerializeField] private UILabel _labelMineAreaName = null;
    [SerializeField] private UILabel _labelLeftTime = null;

    [SerializeField] private GameObject _rootTroopCd = null;
    [SerializeField] private UILabel _troopCdTime = null;

    [SerializeField] private UILabel _labelCurrencyTime = null;

    [SerializeField] private GameObject _tileContainer = null;
    [SerializeField] private MerlinTileItem _tileItemTemplate = null;
    [SerializeField] private UIButton _buttonMovePrevious = null;
    [SerializeField] private UIButton _buttonMoveNext = null;
    [SerializeField] private GameObject _battleRedPoint = null;

    [SerializeField] private Color _colorSoftCd;
    [SerializeField] private Color _colorHardCd;
    [SerializeField] private UILabel _labelQuickOccupyCd = null;
    [SerializeField] private GameObject _redTip = null;

    //Add UI
    [SerializeField] private UITexture _playerIcon = null;
    [SerializeField] private UILabel _totalTroop = null;
    [SerializeField] private UILabel _troopPercent = null;
    [SerializeField] private UISlider _slider = null;
    
    #region Member

    /// <summary>
    /// Last portrait id and icon passed to the icon loader; -1 and the empty string make the first
    /// UpdatePlayerPortrait call load the icon.
    /// </summary>
    private long _LastPortrait = -1;
    private string _LastIcon = string.Empty;

    /// <summary>
    /// True while a page request is pending; UpdateTimes checks it so the per-second tick does not
    /// send a second page request on top of one already in flight.
    /// </summary>
    private bool _requesting = false;
    /// <summary>
    /// Page shown on screen, copied from the server's page data in UpdateTiles rather than from the
    /// page that was requested.
    /// </summary>
    private int _currentPage = 0;
    private bool _needShowBattleResult = false;

    private List<MerlinTileItem> _allTileItem = new List<MerlinTileItem>();
    /// <summary>
    /// Local positions of the template's siblings, captured once per OnShow;
    /// RandomPositionsForTiles shuffles these into the nine tile slots.
    /// </summary>
    private List<Vector3> _allTilePosition = new List<Vector3>();
    
    #endregion

    /// <summary>
    /// Shorthand for the payload's kingdom data; it can be null, which OnInputPageIndexEnd checks
    /// for before using it.
    /// </summary>
    private MerlinKingdomData KingdomData
    {
        get
        {
            return MerlinTowerPayload.Instance.KingdomData;
        }
    }

    /// <summary>
    /// Order matters here: slot positions must be read before CreateTiles duplicates the template
    /// into the container, and the handlers must be registered before the first request so its
    /// reply is not missed.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        UnityEngine.Debug.Log("MerlinKingdomHud::OnShow");
        base.OnShow(orgParam);
        _needShowBattleResult = false;


        // Every child of the template's parent, the template included, becomes a slot;
        // RandomPositionsForTiles needs at least nine of them or its picks run out.
        _allTilePosition.Clear();
        Transform positionParent = _tileItemTemplate.transform.parent;
        for (int i = 0, imax = positionParent.GetChildCount(); i < imax; ++i)
        {
            Transform child = positionParent.GetChild(i);
            _allTilePosition.Add(child.localPosition);
        }

        // Each subscription below has a matching removal in OnHide; a handler left attached would
        // keep firing on a hidden HUD.
        DB.DBManager.inst.DB_Item.onDataChanged += OnItemDataChanged;

        MessageHub.inst.GetPortByAction("magicTower:enterMineField").AddEvent(this.OnEnterMineFieldResponse);
        MessageHub.inst.GetPortByAction("magicTower:gather").AddEvent(this.OnGatherResponse);
        MessageHub.inst.GetPortByAction("magicTower:pvpBattle").AddEvent(this.OnPvPBattleResponse);
        // A find-free-mine reply is treated like a page load, because it is handled by the same
        // method as enterMineField.
        MessageHub.inst.GetPortByAction("magicTower:findFreeMine").AddEvent(this.OnEnterMineFieldResponse);
        MessageHub.inst.GetPortByAction("magicTower:revenge").AddEvent(this.OnPvPBattleResponse);

        MessageHub.inst.GetPortByAction("magic_tower_gather_done").AddEvent(this.OnJobComplete);
        MessageHub.inst.GetPortByAction("magic_tower_over").AddEvent(this.OnMerlinTowerOver);
        MessageHub.inst.GetPortByAction("magic_tower_combat_failure").AddEvent(this.OnAttacked);

        MerlinTowerPayload.Instance.onBoughtCompleteResponse += OnBuyBenefitCompleteResponse;
        Oscillator.Instance.secondEvent += this.OnSecondTick;

        // The template stays hidden and serves only as the source for CreateTiles copies.
        _tileItemTemplate.gameObject.SetActive(false);
        _marchSlotItem.SetClickCallback(this.OnMarchSlotItemClicked);

        CreateTiles();
        UpdateUI();

        // A pending mine index is turned into a one-based page number. Example: index 10 gives (10
        // - 1) / 9 + 1 = 2, and index 9 gives 1. The index is reset afterwards so the jump happens
        // only once.
        if(MerlinTowerFacade.RequestEnterMineIndex != 0)
        {
            long pageIndex = (MerlinTowerFacade.RequestEnterMineIndex - 1)  / MAX_TILE_PER_PAGE + 1;
            RequestEnterMineField(pageIndex);
            MerlinTowerFacade.RequestEnterMineIndex = 0;
        }
        else
        {
            var userData = MerlinTowerPayload.Instance.UserData;
            // With a gather job running, page 0 is requested instead of START_PAGE_INDEX; the
            // reply decides which page is shown, since UpdateTiles takes the page from the server
            // data.
            if (userData.mineJobId != 0)
            {
                RequestEnterMineField(0);
            }
            else
            {
                RequestEnterMineField(START_PAGE_INDEX);
            }
        }
    }

    /// <summary>
    /// Mirrors every subscription made in OnShow, then destroys the tiles, which CreateTiles
    /// rebuilds on the next show.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        UnityEngine.Debug.Log("MerlinKingdomHud::OnHide");
        base.OnHide(orgParam);

        DB.DBManager.inst.DB_Item.onDataChanged -= OnItemDataChanged;

        MessageHub.inst.GetPortByAction("magicTower:enterMineField").RemoveEvent(this.OnEnterMineFieldResponse);
        MessageHub.inst.GetPortByAction("magicTower:gather").RemoveEvent(this.OnGatherResponse);
        MessageHub.inst.GetPortByAction("magicTower:pvpBattle").RemoveEvent(this.OnPvPBattleResponse);
        MessageHub.inst.GetPortByAction("magicTower:findFreeMine").RemoveEvent(this.OnEnterMineFieldResponse);
        MessageHub.inst.GetPortByAction("magicTower:revenge").RemoveEvent(this.OnPvPBattleResponse);

        MessageHub.inst.GetPortByAction("magic_tower_gather_done").RemoveEvent(this.OnJobComplete);
        MessageHub.inst.GetPortByAction("magic_tower_over").RemoveEvent(this.OnMerlinTowerOver);
        MessageHub.inst.GetPortByAction("magic_tower_combat_failure").RemoveEvent(this.OnAttacked);

        MerlinTowerPayload.Instance.onBoughtCompleteResponse -= OnBuyBenefitCompleteResponse;
        Oscillator.Instance.secondEvent -= this.OnSecondTick;

        DestoryAllTiles();
    }

    /// <summary>
    /// Any item change, whatever its id, just refreshes the coin count label.
    /// </summary>
    protected void OnItemDataChanged(long id)
    {
        UpdateCurrencyCount();
    }

    /// <summary>
    /// Only marks the UI dirty; the redraw happens in Update on the main loop.
    /// </summary>
    protected void OnJobComplete(object data)
    {
        _uiDirty = true;
    }

    /// <summary>
    /// The tower session has ended: the popup's close callback requests exit, so the player leaves
    /// as soon as the message is dismissed.
    /// </summary>
    protected void OnMerlinTowerOver(object data)
    {
        UnityEngine.Debug.Log("MerlinKingdomHud::OnMerlinTowerOver");
        MessageBoxWith1Button.Parameter param = new MessageBoxWith1Button.Parameter();
        param.Title = I2.Loc.ScriptLocalization.Get("tower_refresh_button");
        param.Content = I2.Loc.ScriptLocalization.Get("tower_crystal_mines_time_limit_description");
        param.Okay = I2.Loc.ScriptLocalization.Get("id_uppercase_okay");
        param.OnCloseCallback = () =>
        {
            MerlinTowerFacade.RequestExit();
        };
        UIManager.inst.OpenPopup("MessageBoxWith1Button", param);
    }

    protected void OnAttacked(object data)
    {
        UnityEngine.Debug.Log("MerlinKingdomHud::OnAttacked");
        _uiDirty = true;
    }

    /// <summary>
    /// If the march belongs to a page other than the one on screen, page 0 is requested, the same
    /// request OnShow sends while a gather job is running.
    /// </summary>
    protected void OnMarchSlotItemClicked(MerlinMarchSlotItem slotItem)
    {
        UserMerlinTowerData userData = MerlinTowerPayload.Instance.UserData;
        if (userData.CurrentPage != _currentPage)
        {
            RequestEnterMineField(0);
        }
    }

    /// <summary>
    /// Runs once per second: refreshes the timers, then decides the red tip. With a monster present
    /// the previous level is checked. Example: level 3 with a monster checks level 2; level 1 with
    /// a monster still checks level 1.
    /// </summary>
    protected void OnSecondTick(int delta)
    {
        UpdateTimes();
        //Red Tip
        if (MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo != null)
        {
            var currentLevel = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo.Level;
            if (MerlinTowerPayload.Instance.UserData.HasMonster && currentLevel > 1)
            {
                SetRedTipDisplay(currentLevel - 1);
            }else
            {
                SetRedTipDisplay(currentLevel);
            }
        }
    }

    #region Network

    private void SetRedTipDisplay(int level)
    {
        if (MerlinTowerPayload.Instance.CanShowTipInCurrentLevel(level))
        {
            _redTip.SetActive(true);
        }
        else
        {
            _redTip.SetActive(false);
        }
    }

    /// <summary>
    /// Sends the request and locks paging until the reply arrives; UpdateTiles re-enables the
    /// buttons and input from the new page data.
    /// </summary>
    protected void RequestEnterMineField(long pageIndex)
    {
        MerlinTowerPayload.Instance.SendEnterMineFieldRequest(pageIndex, -1L);

        _buttonMovePrevious.isEnabled = false;
        _buttonMoveNext.isEnabled = false;
        _inputPageIndex.enabled = false;
        _requesting = true;
    }

    /// <summary>
    /// A null reply only clears _requesting; the tiles, and with them the paging controls, are
    /// refreshed only when data came back.
    /// </summary>
    protected void OnEnterMineFieldResponse(object data)
    {
        if (data != null)
        {
            _tilesDirty = true;
        }
        _requesting = false;
    }

    /// <summary>
    /// A reply that is not a Hashtable or that carries errno reloads the current page, so the tiles
    /// match the server state again.
    /// </summary>
    protected void OnGatherResponse(object data)
    {
        Hashtable ht = data as Hashtable;
        if(ht != null && !ht.ContainsKey("errno"))
        {
            _uiDirty = true;
            _tilesDirty = true;
        }
        else
        {
            RequestEnterMineField(_currentPage);
        }
    }

    /// <summary>
    /// Same success and error handling as a gather, plus a flag that opens the war report popup on
    /// the next frame.
    /// </summary>
    protected void OnPvPBattleResponse(object data)
    {
        Hashtable ht = data as Hashtable;
        if (ht != null && !ht.ContainsKey("errno"))
        {
            _uiDirty = true;
            _tilesDirty = true;
            _needShowBattleResult = true;
        }
        else
        {
            RequestEnterMineField(_currentPage);
        }
    }

    #endregion

    #region UI

    /// <summary>
    /// Dirty flags set by event handlers and consumed once per frame in Update, so a burst of
    /// replies leads to a single redraw.
    /// </summary>
    private bool _tilesDirty = false;
    private bool _uiDirty = false;

    /// <summary>
    /// Each flag is cleared before its work runs, so a handler that sets it again during that work
    /// schedules another pass on the next frame. Tiles are laid out before the battle report opens
    /// and before the full UI refresh.
    /// </summary>
    protected void Update()
    {
        if(_tilesDirty)
        {
            _tilesDirty = false;
            UpdateTiles();
        }

        if(_needShowBattleResult)
        {
            _needShowBattleResult = false;
            ShowBattleResult();
        }

        if(_uiDirty)
        {
            _uiDirty = false;
            UpdateUI();
        }
    }

    /// <summary>
    /// The icon is requested only when the portrait id or icon string differs from the cached pair,
    /// so calling this on every UI refresh does not reload the image.
    /// </summary>
    private void UpdatePlayerPortrait()
    {
        if (_LastPortrait != PlayerData.inst.userData.portrait ||
            _LastIcon != PlayerData.inst.userData.Icon)
        {
            CustomIconLoader.Instance.requestCustomIcon(_playerIcon, PlayerData.inst.userData.PortraitIconPath, PlayerData.inst.userData.Icon, false);
            _LastPortrait = PlayerData.inst.userData.portrait;
            _LastIcon = PlayerData.inst.userData.Icon;
        }
    }

    /// <summary>
    /// Capacity is shown as "current/max" and as a rounded percentage. Example: 750 of 1000 gives a
    /// slider value of 0.75 and the text "75%"; 1 of 3 gives "33.33%". A zero maxCapacity makes the
    /// float division produce Infinity or NaN rather than throw.
    /// </summary>
    private void UpdatePlayerInfo()
    {
        UpdatePlayerPortrait();

        var userData = MerlinTowerPayload.Instance.UserData;
        _totalTroop.text = string.Format("{0}/{1}", userData.capacity.ToString(), userData.maxCapacity.ToString());
        float percent = ((float)userData.capacity) / userData.maxCapacity;
        _slider.value = percent;
        double degree = System.Math.Round((double)(percent * 100), 2);
        _troopPercent.text = string.Format("{0}%", degree);
    }

    public void OnPlayerInfoClicked()
    {
        UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlg", null, true, true, true);
    }

    /// <summary>
    /// After a benefit purchase only the player panel is refreshed, since capacity is what it
    /// shows.
    /// </summary>
    public void OnBuyBenefitCompleteResponse()
    {
        UpdatePlayerInfo();
    }

    /// <summary>
    /// Reads the stored PvP result; win defaults to false when the key is missing or its text does
    /// not parse as a boolean. The report opens only when detail is a Hashtable.
    /// </summary>
    protected void ShowBattleResult()
    {
        Hashtable ht= MerlinTowerPayload.Instance.PvpBattleResult;
        if(ht != null)
        {
            bool win = false;
            if (ht.ContainsKey("win") && ht["win"] != null)
            {
                Boolean.TryParse(ht["win"].ToString(), out win);
            }

            if (ht.ContainsKey("detail") && ht["detail"] != null)
            {
                Hashtable hashtable = ht["detail"] as Hashtable;
                if (hashtable != null)
                {
                    UIManager.inst.OpenPopup("MerlinTower/MerlinTowerWarReportPopup", new MerlinTowerWarReportPopup.Parameter()
                    {
                        winWar = win,
                        mailData = hashtable,
                        isFightMonster = false
                    });
                }
            }
        }
    }

    /// <summary>
    /// Null-checked because Unity objects can already be destroyed, for example when the scene is
    /// torn down.
    /// </summary>
    protected void DestoryAllTiles()
    {
        foreach (var item in _allTileItem)
        {
            if (item)
            {
                GameObject.Destroy(item.gameObject);
            }
        }
        _allTileItem.Clear();
    }

    /// <summary>
    /// Always destroys the old tiles first, so repeated calls leave exactly MAX_TILE_PER_PAGE tiles
    /// in _allTileItem.
    /// </summary>
    protected void CreateTiles()
    {
        DestoryAllTiles();

        for ( int i = 0; i < MAX_TILE_PER_PAGE; ++i)
        {
            GameObject obj = Utils.DuplicateGOB(_tileItemTemplate.gameObject, _tileContainer.transform);
            // Activated explicitly because the template was deactivated in OnShow.
            NGUITools.SetActive(obj, true);
            _allTileItem.Add(obj.GetComponent<MerlinTileItem>());
        }
    }

    /// <summary>
    /// Full redraw: mine-area title, march slot, battle red point, player panel, coin count, tiles
    /// and timers. The title text depends on novice protection; its second parameter is Speed times
    /// 3600, so a Speed of 5 formats 18000.
    /// </summary>
    protected void UpdateUI()
    {
        MagicTowerMainInfo mainInfo = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo;
        if (mainInfo != null)
        {
            Dictionary<string, string> para = new Dictionary<string, string>() { { "0", mainInfo.MineLevel.ToString() }, { "1", Utils.FormatShortThousands(mainInfo.Speed * 3600) } };
            string result = string.Empty;
            if(mainInfo.NoviceProtection > 0)
            {
                result = I2.Loc.ScriptLocalization.GetWithPara("tower_mine_level_guarded_description", para, true);
            }
            else
            {
                result = I2.Loc.ScriptLocalization.GetWithPara("tower_mine_level_title", para, true);
            }
            _labelMineAreaName.text = result;
        }
        _marchSlotItem.UpdateUI();

        if (_battleRedPoint != null)
        {
            _battleRedPoint.SetActive(MerlinTowerPayload.Instance.UserData.showRedPoint > 0);
        }

        UpdatePlayerInfo();
        UpdateCurrencyCount();
        UpdateTiles();
        UpdateTimes();
    }

    protected void UpdateCurrencyCount()
    {
        // Uses the same currency id that OnButtonExchangeShopClick passes to the store.
        long count = ItemBag.Instance.GetItemCount("item_magic_tower_coin_1");
        _labelCurrencyTime.text = Utils.FormatThousands(count.ToString());
    }

    /// <summary>
    /// Returns early until user, kingdom and tower data are all present. A hard troop cooldown
    /// takes precedence over the battle cooldown, and each is shown in its own colour.
    /// </summary>
    protected void UpdateTimes()
    {
        var userData = MerlinTowerPayload.Instance.UserData;
        MagicTowerMainInfo mainInfo = userData.CurrentTowerMainInfo;
        MerlinKingdomData kingdomData = MerlinTowerPayload.Instance.KingdomData;

        if (userData == null || kingdomData == null || mainInfo == null)
        {
            return;
        }

        //left time
        _labelLeftTime.text = I2.Loc.ScriptLocalization.Get("tower_mining_time_status") + Utils.FormatTime(kingdomData.LeftTime, true, true, true);
        //cd time
        if (userData.IsInCd)
        {
            _rootTroopCd.SetActive(true);
            _troopCdTime.color = _colorHardCd;
            _troopCdTime.text = I2.Loc.ScriptLocalization.Get("tower_troops_rest_time_status") + Utils.FormatTime(userData.LeftCdTime, true, true, true);
            
        }
        else if ( userData.BattleCd > 0)
        {
            _rootTroopCd.SetActive(true);
            _troopCdTime.color = _colorSoftCd;
            _troopCdTime.text = I2.Loc.ScriptLocalization.Get("tower_troops_rest_time_status") + Utils.FormatTime(userData.BattleCd, true, true, true);
        }
        else
        {
            _rootTroopCd.SetActive(false);
        }

        if (userData.QuickSearchCd > 0)
        {
            _labelQuickOccupyCd.gameObject.SetActive(true);
            _labelQuickOccupyCd.text = Utils.FormatTime(userData.QuickSearchCd, isDay: false, isHour: false, isSeconds: true);
        }
        else
        {
            _labelQuickOccupyCd.gameObject.SetActive(false);
        }

        _marchSlotItem.SecondTick();

        // Set when a tile's gather has finished outside novice protection while time remains; it
        // triggers at most one page request per tick, and none while a request is already pending.
        bool needRefresh = false;

        foreach (var tile in _allTileItem)
        {
            if (tile)
            {
                tile.OnSecondTick();
                MerlinMineData mineData = tile.MineData;
                if (mineData != null)
                {
                    if (mineData.IsGatherFinished)
                    {
                        if(mainInfo.NoviceProtection > 0)
                        {
                            //gather finish in cool down simply refresh tile
                            tile.SetData(null, tile.Page, tile.Index, OnTileClicked);
                        }
                        else
                        {
                            if (kingdomData.LeftTime > 0)
                            {
                                needRefresh = true;
                            }
                        }
                    }
                }
            }
        }

        if (needRefresh && !_requesting)
        {
            RequestEnterMineField(_currentPage);
        }
    }

    /// <summary>
    /// Seeds the generator with level * 10000 + pageIndex, so the same level and page always give
    /// the same layout. Example: level 3, page 2 gives seed 30002. Positions are drawn without
    /// replacement, so no two tiles share a slot. Setting UnityEngine.Random.seed changes the
    /// engine's global generator state.
    /// </summary>
    protected List<Vector3> RandomPositionsForTiles(int level, int pageIndex)
    {
        List<Vector3> result = new List<Vector3>();
        UnityEngine.Random.seed = level * 10000 + pageIndex;
        List<int> nextPositionIndex = new List<int>();
        for (int i = 0; i < _allTilePosition.Count; ++i)
        {
            nextPositionIndex.Add(i);
        }

        for (int i = 0; i < MAX_TILE_PER_PAGE; ++i)
        {
            // Random.Range with integer arguments excludes the upper bound; when one index
            // remains, Range(0, 0) returns 0.
            int index = UnityEngine.Random.Range(0, nextPositionIndex.Count - 1);
            result.Add(_allTilePosition[nextPositionIndex[index]]);
            nextPositionIndex.RemoveAt(index);
        }

        return result;
    }

    /// <summary>
    /// Closes any open tile menu first, because the tiles are about to be given new data and
    /// positions.
    /// </summary>
    protected void UpdateTiles()
    {
        CloseCircleMenu();

        MerlinKingdomData kingdomData = MerlinTowerPayload.Instance.KingdomData;
        _inputPageIndex.text = kingdomData.page.ToString();
        _currentPage = kingdomData.page;

        MagicTowerMainInfo mainInfo = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo;
        if (mainInfo == null)
        {
            return;
        }

        // Must match MAX_TILE_PER_PAGE and the size of _allTileItem, which is indexed directly
        // below.
        const int count = 9;
        // Under novice protection paging is locked, and the player's own mine is swapped into
        // show_index. Example: own mine at index 5 with show_index 0 swaps entries 0 and 5, so
        // that mine appears in tile 0.
        if (mainInfo.NoviceProtection > 0)
        {
            _buttonMoveNext.isEnabled = false;
            _buttonMovePrevious.isEnabled = false;
            _inputPageIndex.enabled = false;
            if (kingdomData.show_index < kingdomData.mine_list.Count)
            {
                for(int i = 0; i < kingdomData.mine_list.Count; ++i)
                {
                    MerlinMineData mine = kingdomData.mine_list[i];
                    if( mine != null && mine.uid == PlayerData.inst.uid)
                    {
                        var temp = mine;
                        kingdomData.mine_list[i] = kingdomData.mine_list[kingdomData.show_index];
                        kingdomData.mine_list[kingdomData.show_index] = temp;
                        break;
                    }
                }
            }
        }
        else
        {
            _inputPageIndex.enabled = true;
            // Next is enabled below max_page and Previous above page 1, which keeps button paging
            // within 1..max_page.
            _buttonMoveNext.isEnabled = kingdomData.page < kingdomData.max_page;
            _buttonMovePrevious.isEnabled = kingdomData.page > 1;
        }
        List<Vector3> positions = RandomPositionsForTiles(mainInfo.Level, _currentPage);

        for (int i = 0; i < count; ++i)
        {
            MerlinMineData mineData = null;
            // Tiles beyond the end of mine_list, or every tile when the list is null, get null
            // data.
            if (kingdomData.mine_list != null && kingdomData.mine_list.Count > i)
            {
                mineData = kingdomData.mine_list[i];
            }
            _allTileItem[i].SetData(mineData, kingdomData.page, i, OnTileClicked);
            _allTileItem[i].transform.localPosition = positions[i];
        }

        // A pending request to open a mine's menu is mapped to a tile by the remainder of 9.
        // Example: 20 % 9 = 2 opens tile 2's menu. It is reset to -1 so the menu opens only once.
        long requestOpenMienIndex = MerlinTowerPayload.Instance.RequestOpenMienIndex;
        if(requestOpenMienIndex != -1)
        {
            int localIndex = (int) (requestOpenMienIndex % 9);
            _allTileItem[localIndex].ShowCircleMenu();
            MerlinTowerPayload.Instance.RequestOpenMienIndex = -1;
        }
    }

    #endregion

    #region Ui Event

    public void OnButtonPreviusClicked()
    {
        UnityEngine.Debug.Log("OnButtonPreviusClicked");
        MerlinKingdomData kingdomData = MerlinTowerPayload.Instance.KingdomData;
        // The Previous button itself is already disabled on page 1 by UpdateTiles.
        if (kingdomData.page > 0)
        {
            RequestEnterMineField(kingdomData.page - 1);
        }
    }

    public void OnButtonNextClicked()
    {
        UnityEngine.Debug.Log("OnButtonNextClicked");
        MerlinKingdomData kingdomData = MerlinTowerPayload.Instance.KingdomData;
        if (kingdomData.page < kingdomData.max_page)
        {
            RequestEnterMineField(kingdomData.page + 1);
        }
    }

    /// <summary>
    /// Unparsable text leaves index at 0, and the clamp raises that to 1. Example: "50" with
    /// max_page 12 becomes 12. A request goes out only when the page changes, and the field is
    /// rewritten with the normalized number.
    /// </summary>
    public void OnInputPageIndexEnd()
    {
        UnityEngine.Debug.Log("OnInputPageIndexEnd");
        if (KingdomData == null)
        {
            return;
        }
        int index = 0;
        int.TryParse(_inputPageIndex.value, out index);
        index = Mathf.Clamp(index, 1, KingdomData.max_page);

        if (index != KingdomData.page)
        {
            RequestEnterMineField(index);
        }
        _inputPageIndex.value = index.ToString();
    }
    
    /// <summary>
    /// Checks run in order: quick-search cooldown, an already running gather, the configured VIP
    /// level, then whether VIP is active. Only when all pass does the confirm box lead to
    /// DoQuickOccupy.
    /// </summary>
    public void OnButtonQuickOccupyClicked()
    {
        UnityEngine.Debug.Log("OnButtonQuickOccupyClicked");
        if(MerlinTowerPayload.Instance.UserData.QuickSearchCd > 0)
        {
            UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("toast_tower_quick_mining_cooldown"), null);
            return;
        }
        if(MerlinTowerPayload.Instance.UserData.mineJobId != 0)
        {
            //Only one gather is allowed per time
            UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.Get("toast_mine_occupy_only_one"), null);
            return;
        }
        GameConfigInfo data = ConfigManager.inst.DB_GameConfig.GetData("magic_tower_fast_occupy_need_vip");
        // The VIP level is looked up from the player's VIP points, cast to int.
        var vipLevelData = ConfigManager.inst.DB_VIP_Level.VIPInfoForPoints((int)PlayerData.inst.userData.vipPoint);
        // If the VIP requirement or the level entry is missing, the VIP checks are skipped and the
        // confirm dialog opens directly.
        if (data != null && vipLevelData != null)
        {
            if (data.ValueInt > vipLevelData.Level) //Not Enough VipLevel
            {
                MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
                string content = I2.Loc.ScriptLocalization.GetWithPara("tower_mine_vip_requirement_description", new Dictionary<string, string>()
                {
                    { "0", data.ValueInt.ToString() }
                }, true);
                param.title = I2.Loc.ScriptLocalization.Get("dragon_knight_raid_vip_low_title");
                param.content = content;
                param.yes = I2.Loc.ScriptLocalization.Get("vip_upgrade_button");
                param.no = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel");
                param.style = MessageBoxWith2Buttons.Style.RedBlue;
                param.noCallback = null;
                param.yesCallback = () =>
                {
                    UIManager.inst.OpenDlg("VIP/VipBaseDlg");
                };
                UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
            }
            else
            {
                // The level is high enough but VIP is not active, so the dialog offers activation
                // instead of an upgrade.
                if (PlayerData.inst.userData.vipJobId == 0)
                {
                    MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
                    string content = I2.Loc.ScriptLocalization.GetWithPara("tower_mine_vip_requirement_description", new Dictionary<string, string>()
                    {
                        { "0", data.ValueInt.ToString() }
                    }, true);
                    param.title = I2.Loc.ScriptLocalization.Get("dragon_knight_vip_not_open_title");
                    param.content = content;
                    param.yes = I2.Loc.ScriptLocalization.Get("vip_activate_button");
                    param.no = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel");
                    param.style = MessageBoxWith2Buttons.Style.RedBlue;
                    param.noCallback = null;
                    param.yesCallback = () =>
                    {
                        UIManager.inst.OpenDlg("VIP/VipBaseDlg");
                    };
                    UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
                }
                else
                {
                    CloseCircleMenu();
                    MessageBoxWith1Button.Parameter param = new MessageBoxWith1Button.Parameter();
                    param.Title = I2.Loc.ScriptLocalization.Get("tower_speed_up_mining_button");
                    param.Content = I2.Loc.ScriptLocalization.Get("tower_mine_searching_description");
                    param.Okay = I2.Loc.ScriptLocalization.Get("id_uppercase_okay");
                    param.OnCloseCallback = () =>
                    {
                        DoQuickOccupy();
                    };
                    UIManager.inst.OpenPopup("MessageBoxWith1Button", param);
                }
            }
        }
        else
        {
            CloseCircleMenu();
            MessageBoxWith1Button.Parameter param = new MessageBoxWith1Button.Parameter();
            param.Title = I2.Loc.ScriptLocalization.Get("tower_speed_up_mining_button");
            param.Content = I2.Loc.ScriptLocalization.Get("tower_mine_searching_description");
            param.Okay = I2.Loc.ScriptLocalization.Get("id_uppercase_okay");
            param.OnCloseCallback = () =>
            {
                DoQuickOccupy();
            };
            UIManager.inst.OpenPopup("MessageBoxWith1Button", param);
        }
    }

    /// <summary>
    /// Opens the troop allocation dialog. On confirm, a player under novice protection gets a
    /// direct gather request; otherwise a find-free-mine request is sent, and its reply is handled
    /// by OnEnterMineFieldResponse.
    /// </summary>
    protected void DoQuickOccupy()
    {
        var param = new MerlinTowerOreMarchAllocDlg.Parameter()
        {
            desTroopCount = 1000,
            maxTime = 10000,
            remainTime = NetServerTime.inst.ServerTimestamp + 360000,
            speed = 100,
            isRally = false,
            marchType = MarchAllocDlg.MarchType.gather,
            confirmCallback = (troops, withDragon) =>
            {
                MagicTowerMainInfo mainInfo = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo;
                if(mainInfo != null && mainInfo.NoviceProtection > 0)
                {
                    MerlinTowerPayload.Instance.SendGatherRequest(troops, withDragon, 1, 0);
                }
                else
                {
                    MerlinTowerPayload.Instance.SendFindFreeMineRequest(troops, withDragon);
                }
            }
        };
        UIManager.inst.OpenDlg("MerlinTower/MerlinTowerOreMarchAllocDlg", param, true, true, true);
    }

    /// <summary>
    /// Clears the unread marker in the payload as well as on screen, so a later UpdateUI does not
    /// show it again.
    /// </summary>
    public void OnButtonBattleHistoryClicked()
    {
        UnityEngine.Debug.Log("OnButtonBattleHistoryClicked");
        MerlinTowerPayload.Instance.UserData.showRedPoint = 0;
        if (_battleRedPoint != null)
        {
            _battleRedPoint.SetActive(false);
        }
        UIManager.inst.OpenPopup("MerlinTower/MerlinTowerWarLogPop", null);
    }

    public void OnButtonSettingClicked()
    {
        UnityEngine.Debug.Log("OnButtonSettingClicked");
        UIManager.inst.OpenPopup("MerlinTower/MerlinTowerSettingPopup", null);
    }

    /// <summary>
    /// Nothing opens until the tower main info is available, because the store needs its level.
    /// </summary>
    public void OnButtonBuyBenefitClicked()
    {
        UnityEngine.Debug.Log("OnButtonBuyBenefitClicked");
        MagicTowerMainInfo mainInfo = MerlinTowerPayload.Instance.UserData.CurrentTowerMainInfo;
        if (mainInfo != null)
        {
            UIManager.inst.OpenPopup("MerlinTower/MerlinTowerBuffStorePopup", new MerlinTowerBuffStorePopup.Parameter()
            {
                layer = mainInfo.Level
            });
        }
    }

    public void OnButtonViewBenefitClicked()
    {
        UnityEngine.Debug.Log("OnButtonViewBenefitClicked");
        UIManager.inst.OpenPopup("MerlinTower/MerlinTowerViewBenefitsPopup", null);
    }

    /// <summary>
    /// Closes every tile menu before opening this one, so only one circle menu is open at a time.
    /// </summary>
    protected void OnTileClicked(MerlinTileItem tileItem)
    {
        UnityEngine.Debug.Log("OnTileClicked");
        CloseCircleMenu();
        tileItem.ShowCircleMenu();
    }

    public void OnBackgroundClicked()
    {
        UnityEngine.Debug.Log("OnBackgroundClicked");
        CloseCircleMenu();
    }

    /// <summary>
    /// Called before tile data changes and before quick occupy, so no menu stays open over stale
    /// tile contents.
    /// </summary>
    public void CloseCircleMenu()
    {
        foreach(var tile in _allTileItem)
        {
            tile.CloseCircleMenu();
        }
    }

    public void OnButtonExchangeShopClick()
    {
        var param = new DungeonAncientStoreDialog.Parameter();
        param.group = "magic_tower_shop";
        param.currency = "item_magic_tower_coin_1";
        UIManager.inst.OpenDlg("DragonKnight/DungeonAncientStoreDialog", param, true, true, true);
    }

    #endregion UI Event
}
