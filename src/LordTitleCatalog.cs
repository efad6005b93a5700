/*
 * Builds a two-level collapsible tree of lord titles. A level-1 node shows a sort group and, when
 * clicked open, spawns pooled level-2 children, one for each visible title in that group. Each
 * child links to its parent, so clicks, highlighting and table repositioning travel up the chain,
 * and a level-2 click is reported through the parent's OnCurrentCatalogClicked. SetData records
 * the level and id and subscribes to user, title and per-second updates; ClearData unsubscribes
 * and returns children to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LordTitleCatalog : MonoBehaviour
{
    [SerializeField] private UILabel _catalogName;
    [SerializeField] private UITexture _catalogTexture;
    [SerializeField] private UISprite _catalogArrowSprite;
    [SerializeField] private UISprite _catalogPickedSprite;
    [SerializeField] private GameObject _catalogLockStatus;
    [SerializeField] private GameObject _catalogCanUnlockStatus;
    [SerializeField] private GameObject _catalogActivatedStatus;
    [SerializeField] private GameObject _catalogNewStatus;

    [SerializeField] private LordTitleCatalog _parentCatalog;
    [SerializeField] private UITable _subcatalogTable;
    [SerializeField] private GameObject _subcatalogItemPrefab;
    [SerializeField] private GameObject _subcatalogItemRoot;

    /// <summary>
    /// Level 1 marks a group node whose children are titles; level 2 marks a title node that has no
    /// children of its own.
    /// </summary>
    private int _catalogLevel = 0;
    private long _catalogId = 0;
    /// <summary>
    /// Flipped on every click; for level-1 nodes it is the open state that Folded reports.
    /// </summary>
    private bool _catalogClicked = false;
    /// <summary>
    /// Children are keyed by their index in the priority-sorted config list, so the keys skip
    /// numbers where titles were filtered out.
    /// </summary>
    private Dictionary<int, LordTitleCatalog> _catalogItemDict = new Dictionary<int, LordTitleCatalog>();

    private Color _catalogClickColor = new Color(0.92156863f, 0.5372549f, 0.0f);
    private Color _catalogOriginColor;
    private GameObjectPool _itemPool = new GameObjectPool();

    public Action<LordTitleCatalog> OnCurrentCatalogClicked;


    public int CatalogLevel
    {
        get { return _catalogLevel; }
    }

    public long CatalogId
    {
        get { return _catalogId; }
    }

    public LordTitleCatalog ParentCatalog
    {
        get { return _parentCatalog; }
    }

    /// <summary>
    /// Level-2 nodes are never folded; other nodes count as folded until an odd number of clicks
    /// has opened them.
    /// </summary>
    public bool Folded
    {
        get
        {
            if (CatalogLevel == 2)
                return false;
            return !_catalogClicked;
        }
    }

    public string CatalogName {
        get {
            return _catalogName.text;
        }
    }

    public void SetData(int catalogLevel, long catalogId)
    {
        _catalogLevel = catalogLevel;
        _catalogId = catalogId;
        // Captures the label's current color as the base color, treating black as white.
        _catalogOriginColor = _catalogName.color;
        if (_catalogOriginColor == Color.black)
        {
            _catalogOriginColor = Color.white;
        }

        // Handlers are attached before UpdateUI, so later data changes also reach this node.
        AddEventHandler();

        UpdateUI();
    }

    public void ClearData()
    {
        RemoveEventHandler();

        ClearCatalogData();
    }

    /// <summary>
    /// Each of the four markers is toggled on its own; the activated marker needs the title to be
    /// unlocked and equal to the player's current lord title.
    /// </summary>
    public void RefreshStatus()
    {
        NGUITools.SetActive(_catalogLockStatus, LordTitlePayload.Instance.IsAvatorLocked(_catalogId));
        NGUITools.SetActive(_catalogCanUnlockStatus, LordTitlePayload.Instance.GetItemCountByAvator(_catalogId) > 0);
        NGUITools.SetActive(_catalogActivatedStatus, !LordTitlePayload.Instance.IsAvatorLocked(_catalogId) && PlayerData.inst.userData.LordTitle == _catalogId);
        NGUITools.SetActive(_catalogNewStatus, LordTitlePayload.Instance.IsAvatorNew(_catalogId));
    }

    /// <summary>
    /// Shows the picked sprite on this node and on every ancestor, so a selected title also
    /// highlights its group.
    /// </summary>
    public void SetNameColor()
    {
        if (_catalogPickedSprite)
        {
            NGUITools.SetActive(_catalogPickedSprite.gameObject, true);
        }

        if (ParentCatalog != null)
        {
            ParentCatalog.SetNameColor();
        }
    }

    public void OnCatalogClicked()
    {
        // The first click opens the node and builds its children; the second closes it and returns
        // them to the pool.
        _catalogClicked = !_catalogClicked;

        if (_catalogArrowSprite != null)
        {
            // The arrow turns -90 degrees around Z when the node is open and back to 0 when it is
            // closed.
            _catalogArrowSprite.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, _catalogClicked ? -90.0f : 0.0f));
        }

        // Nodes without a sub-table never spawn children and only clear their empty dictionary.
        if (_catalogClicked && _subcatalogTable != null)
        {
            GenerateSubCatalog();
        }
        else
        {
            ClearCatalogData();
        }

        // Runs after the children change, so this table and every ancestor table recalculate their
        // layout.
        RepositionCatalog();

        // A level-1 node passes itself to its own listener, while a level-2 node passes itself to
        // its parent's listener, so one handler on a group receives clicks from all its titles.
        switch (_catalogLevel)
        {
            case 1:
                if (OnCurrentCatalogClicked != null)
                {
                    OnCurrentCatalogClicked(this);
                }
                break;
            case 2:
                if (_parentCatalog != null &&
                    _parentCatalog.OnCurrentCatalogClicked != null)
                {
                    _parentCatalog.OnCurrentCatalogClicked(this);
                }
                break;
        }

        // Opening a real title passes 0 to SetUnlockedStatus, then redraws the markers from the
        // updated payload.
        if (_catalogLevel == 2 &&
            _catalogId > 0)
        {
            LordTitlePayload.Instance.SetUnlockedStatus(_catalogId, 0);
            RefreshStatus();
        }
    }

    public void ResetNameColor()
    {
        // Hides the picked sprite only when the stored base color has non-zero alpha; before
        // SetData runs that color is transparent, so nothing is hidden.
        if (_catalogOriginColor.a > 0.0f &&
            _catalogPickedSprite)
        {
            NGUITools.SetActive(_catalogPickedSprite.gameObject, false);
        }
    }

    /// <summary>
    /// The index is a position in the sorted config list, not among the visible children, so an
    /// index that was filtered out does nothing.
    /// </summary>
    public void SetDefaultSelected(int index)
    {
        if (_catalogItemDict.ContainsKey(index))
        {
            _catalogItemDict[index].OnCatalogClicked();
        }
    }

    /// <summary>
    /// Opens the first child whose id matches; when nothing matches, nothing happens.
    /// </summary>
    public void SetSelected(long lordTitleId)
    {
        if (_catalogItemDict != null)
        {
            foreach (var item in _catalogItemDict)
            {
                if (item.Value.CatalogId == lordTitleId)
                {
                    item.Value.OnCatalogClicked();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Requests an unlock only when the player holds at least one item for this title, and redraws
    /// only if the callback reports success.
    /// </summary>
    public void OnLockMarkClick()
    {
        if (LordTitlePayload.Instance.GetItemCountByAvator(_catalogId) > 0)
        {
            LordTitlePayload.Instance.UnlockAvatorTitle(_catalogId, (ret, data) =>
            {
                if (ret)
                {
                    UpdateUI();
                }
            });
        }
    }

    private void AddEventHandler()
    {
        // Removing each handler before adding it keeps exactly one subscription, even when SetData
        // runs again on a reused pooled node.
        DB.DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
        DB.DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdate;

        LordTitlePayload.Instance.OnLordTitleDataUpdate -= OnLordTitleDataUpdate;
        LordTitlePayload.Instance.OnLordTitleDataUpdate += OnLordTitleDataUpdate;

        Oscillator.Instance.secondEvent -= OnSecond;
        Oscillator.Instance.secondEvent += OnSecond;
    }

    private void RemoveEventHandler()
    {
        DB.DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
        LordTitlePayload.Instance.OnLordTitleDataUpdate -= OnLordTitleDataUpdate;
        // Clearing the click listener here means a node returned to the pool carries no old
        // callback into its next use.
        OnCurrentCatalogClicked = null;

        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }

    }

    /// <summary>
    /// Runs every second, so the time suffix on a title name stays current.
    /// </summary>
    private void OnSecond(int time)
    {
        UpdateUI();
    }

    private void OnUserDataUpdate(long uid)
    {
        // Only the local player's updates count; they refresh the children's markers, not this
        // node's own.
        if (uid == PlayerData.inst.uid)
        {
            foreach (var item in _catalogItemDict)
            {
                item.Value.RefreshStatus();
            }
        }
    }

    private void OnLordTitleDataUpdate()
    {
        UpdateUI();
    }

    private void UpdateUI()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so an
        // event that fires after destruction returns here.
        if (this == null)
        {
            return;
        }

        switch (_catalogLevel)
        {
            case 1:
                {
                    // For a group node, the name comes from the sort table and any texture is
                    // cleared.
                    LordTitleSortInfo lordTitleSortInfo = ConfigManager.inst.DB_LordTitleSort.Get(_catalogId);
                    if (lordTitleSortInfo != null)
                    {
                        _catalogName.text = lordTitleSortInfo.LocName;
                        if (_catalogTexture != null)
                        {
                            _catalogTexture.mainTexture = null;
                        }
                    }
                }
                break;
            case 2:
                {
                    LordTitleMainInfo lordTitleMainInfo = ConfigManager.inst.DB_LordTitleMain.Get(_catalogId);
                    if (lordTitleMainInfo != null)
                    {
                        // Unlocked titles get a running time suffix; locked ones get a fixed
                        // suffix.
                        if (!LordTitlePayload.Instance.IsAvatorLocked(_catalogId))
                        {
                            _catalogName.text = lordTitleMainInfo.LocName + LordTitlePayload.Instance.GetAvatorNameTimeSuffix(_catalogId);
                        }
                        else
                        {
                            _catalogName.text = lordTitleMainInfo.LocName + LordTitlePayload.Instance.GetAvatorNameFixedTimeSuffix(_catalogId);
                        }
                        EquipmentManager.Instance.ConfigQualityLabelWithColor(_catalogName, lordTitleMainInfo.quality);
                        if (_catalogTexture != null)
                        {
                            MarksmanPayload.Instance.FeedMarksmanTexture(_catalogTexture, lordTitleMainInfo.AvatorIconPath);
                            LordTitlePayload.Instance.ApplyUserAvatorEffect(_catalogTexture, lordTitleMainInfo.AvatarIcon);
                        }
                    }
                }
                break;
        }

        RefreshStatus();
    }

    private void ClearCatalogData()
    {
        // Each child loses its callback and subscriptions before it is hidden and released, and
        // then the pool itself is cleared.
        foreach (var item in _catalogItemDict)
        {
            item.Value.OnCurrentCatalogClicked = null;
            item.Value.RemoveEventHandler();
            GameObject go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _catalogItemDict.Clear();
        _itemPool.Clear();
    }

    public void RepositionCatalog()
    {
        if (_subcatalogTable != null)
        {
            // Forces the layout pass to happen now instead of being queued.
            _subcatalogTable.repositionNow = true;
            _subcatalogTable.Reposition();
        }

        if (_parentCatalog != null)
        {
            _parentCatalog.RepositionCatalog();
        }
    }

    private LordTitleCatalog GenerateCatalogSlot(int catalogLevel, long catalogId)
    {
        // The pool is re-initialized with the prefab and root on every call before a child is
        // added under the sub-table.
        _itemPool.Initialize(_subcatalogItemPrefab, _subcatalogItemRoot);
        GameObject go = _itemPool.AddChild(_subcatalogTable.gameObject);
        NGUITools.SetActive(go, true);

        LordTitleCatalog catalogSlot = go.GetComponent<LordTitleCatalog>();
        catalogSlot.SetData(catalogLevel, catalogId);

        return catalogSlot;
    }

    private void GenerateSubCatalog()
    {
        ClearCatalogData();

        List<LordTitleMainInfo> subCatalogInfoList = null;

        switch (_catalogLevel)
        {
            case 1:
                {
                    subCatalogInfoList = ConfigManager.inst.DB_LordTitleMain.GetInfoListBySortId(_catalogId);
                }
                break;
        }

        if (subCatalogInfoList != null)
        {
            // Sorts by ascending priority; priorities 3, 1, 2 become 1, 2, 3, and the indices used
            // as dictionary keys follow that order.
            subCatalogInfoList.Sort((LordTitleMainInfo a, LordTitleMainInfo b)=> { return a.priority.CompareTo(b.priority); });

            for (int i = 0; i < subCatalogInfoList.Count; ++i)
            {
                LordTitleMainInfo info = subCatalogInfoList[i];
                if (info.internalId <= 0)
                    continue;

                // A title is shown if it is configured for display (display 1), if the player
                // holds its items, if it is unlocked, or if it is activated; otherwise it is
                // skipped and leaves a gap in the keys.
                if (info.display == 1 || LordTitlePayload.Instance.GetItemCountByAvator(info.internalId) > 0 || !LordTitlePayload.Instance.IsAvatorLocked(info.internalId) || LordTitlePayload.Instance.IsAvatorActivated(info.internalId))
                {
                    LordTitleCatalog subCatalog = GenerateCatalogSlot(_catalogLevel + 1, subCatalogInfoList[i].internalId);
                    _catalogItemDict.Add(i, subCatalog);
                }
            }
        }
    }
}
