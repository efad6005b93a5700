/*
 * Drives one node of a collapsible category tree of up to three levels, where a level 1 node can
 * spawn level 2 children and a level 2 node can spawn level 3 leaves. SetData stores the level and
 * id and fills the label and sprite from the config table for that level. A click toggles the
 * node, rotates its arrow, builds or tears down pooled child nodes under its table, and lays out
 * every table from this node up to the top. It then raises the OnCurrentCatalogClicked callback
 * held by the level 1 ancestor, passing the clicked node. Children are rebuilt from config on each
 * expand rather than kept.
 */
using System.Collections.Generic;
using UnityEngine;

public class TradingHallCatalog : MonoBehaviour
{
    [SerializeField]
    private UILabel _catalogName;

    [SerializeField]
    private UISprite _catalogSprite;

    [SerializeField]
    private UISprite _catalogArrowSprite;

    [SerializeField]
    private TradingHallCatalog _parentCatalog;                                      /// <summary>
    /// 父目录
    /// </summary>

    [SerializeField]
    private UITable _subcatalogTable;                                               /// <summary>
    /// 子目录
    /// </summary>

    [SerializeField]
    private GameObject _subcatalogItemPrefab;                                       /// <summary>
    /// 子目录item
    /// </summary>

    [SerializeField]
    private GameObject _subcatalogItemRoot;

    private int _catalogLevel;                              /// <summary>
    /// 当前目录的层级
    /// </summary>

    private long _catalogId;                                /// <summary>
    /// 目录ID
    /// </summary>

    private bool _catalogClicked;                           /// <summary>
    /// 是否被点击，折叠/展开
    /// </summary>

    private Color _catalogClickColor = new Color(235.0f / 255.0f, 137.0f / 255.0f, 0 / 255.0f);

    /// <summary>
    /// Captured from the label in SetData; until then it keeps its default alpha of 0, which
    /// ResetNameColor uses to skip restoring a color that was never captured.
    /// </summary>
    private Color _catalogOriginColor;

    /// <summary>
    /// Filled by GenerateSubCatalog with the source list index as key, so skipped ids leave gaps: a
    /// list of 5, 0, 7 gives keys 0 and 2. It must be emptied before each rebuild because Add
    /// throws on a repeated key.
    /// </summary>
    private Dictionary<int, TradingHallCatalog> _catalogItemDict = new Dictionary<int, TradingHallCatalog>();    /// <summary>
                                                                                                                 /// key:item index value:catalog
                                                                                                                 /// </summary>

    private GameObjectPool _itemPool = new GameObjectPool();                        /// <summary>
                                                                                    /// 子目录item池
                                                                                    /// </summary>

    public int CatalogLevel
    {
        get
        {
            return _catalogLevel;
        }
    }

    public long CatalogId
    {
        get
        {
            return _catalogId;
        }
    }

    public TradingHallCatalog ParentCatalog
    {
        get
        {
            return _parentCatalog;
        }
    }

    /// <summary>
    /// Level 3 nodes have no children to expand, so they always report unfolded; other levels are
    /// folded while the toggle flag is false, which is the initial state.
    /// </summary>
    public bool Folded
    {
        get
        {
            if (CatalogLevel == 3)
            {
                return false;
            }
            else
            {
                return !_catalogClicked;
            }
        }
    }

    /// <summary>
    /// Only invoked on level 1 nodes by OnCatalogClicked; level 2 and 3 nodes reach it through one
    /// or two ParentCatalog steps, so a node whose parent links are unset raises nothing.
    /// </summary>
    public System.Action<TradingHallCatalog> OnCurrentCatalogClicked;             /// <summary>
                                                                                  /// 目录被点击委托
                                                                                  /// </summary>

    public void SetData(int catalogLevel, long catalogId)
    {
        _catalogLevel = catalogLevel;
        _catalogId = catalogId;

        this._catalogOriginColor = this._catalogName.color;
        // Exact opaque black is swapped for white, so such a label is later restored to white by
        // ResetNameColor.
        if (this._catalogOriginColor == Color.black)
        {
            this._catalogOriginColor = Color.white;
        }

        this.UpdateUI();
    }

    /// <summary>
    /// Each call flips the state, so the first click expands and the second collapses; expanding
    /// needs a subcatalog table, and without one the node clears instead even though the flag and
    /// arrow show it as expanded.
    /// </summary>
    public void OnCatalogClicked()
    {
        _catalogClicked = !_catalogClicked;

        if (_catalogArrowSprite != null)
        {
            // Minus 90 degrees around Z while expanded, 0 while collapsed.
            _catalogArrowSprite.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, _catalogClicked ? -90 : 0));
        }

        if (_catalogClicked && _subcatalogTable != null)
        {
            this.GenerateSubCatalog();
        }
        else
        {
            this.ClearCatalogData();
        }

        // Runs after the children change so this table and every ancestor table lay out the new
        // sizes before the callback fires.
        this.RepositionCatalog();

        // The notification always goes to the level 1 ancestor's delegate with the clicked node as
        // argument; levels other than 1 to 3 notify no one.
        switch (_catalogLevel)
        {
            case 1:
                if (OnCurrentCatalogClicked != null)
                {
                    OnCurrentCatalogClicked(this);
                }
                break;
            case 2:
                if (_parentCatalog != null)
                {
                    if (_parentCatalog.OnCurrentCatalogClicked != null)
                    {
                        _parentCatalog.OnCurrentCatalogClicked(this);
                    }
                }
                break;
            case 3:
                if (_parentCatalog != null && _parentCatalog.ParentCatalog != null)
                {
                    if (_parentCatalog.ParentCatalog.OnCurrentCatalogClicked != null)
                    {
                        _parentCatalog.ParentCatalog.OnCurrentCatalogClicked(this);
                    }
                }
                break;
        }
    }

    public void ResetNameColor()
    {
        // Does nothing if SetData has not run, since the default color has alpha 0.
        if (this._catalogOriginColor.a > 0)
        {
            this._catalogName.color = this._catalogOriginColor;
        }
    }

    public void SetNameColor()
    {
        // Uses the fixed RGB 235, 137, 0 highlight; ResetNameColor undoes it.
        this._catalogName.color = this._catalogClickColor;
    }

    private void UpdateUI()
    {
        // Each level reads its own config table by the same id; an id missing from that table
        // leaves the label and sprite unchanged.
        switch (_catalogLevel)
        {
            case 1:
                var info1 = ConfigManager.inst.DB_ExchangeHallSort1.Get(_catalogId);
                if (info1 != null)
                {
                    _catalogName.text = info1.Name;
                    if (_catalogSprite != null)
                    {
                        _catalogSprite.spriteName = info1.SpriteName;
                    }
                }
                break;
            case 2:
                var info2 = ConfigManager.inst.DB_ExchangeHallSort2.Get(_catalogId);
                if (info2 != null)
                {
                    _catalogName.text = info2.Name;
                    if (_catalogSprite != null)
                    {
                        _catalogSprite.spriteName = info2.SpriteName;
                    }
                }
                break;
            case 3:
                var info3 = ConfigManager.inst.DB_ExchangeHallSort3.Get(_catalogId);
                if (info3 != null)
                {
                    _catalogName.text = info3.Name;
                    if (_catalogSprite != null)
                    {
                        _catalogSprite.spriteName = info3.SpriteName;
                    }
                }
                break;
        }
    }

    private void ClearCatalogData()
    {
        //利用ObjectPool缓存segment
        foreach (KeyValuePair<int, TradingHallCatalog> kp in _catalogItemDict)
        {
            var segment = kp.Value.gameObject;
            // Each child is hidden before it is handed back to the pool.
            segment.SetActive(false);
            _itemPool.Release(segment);
        }

        _catalogItemDict.Clear();

        //ObjectPool中如果有占用的对象，则清空
        _itemPool.Clear();
    }

    /// <summary>
    /// 重新排列目录和其父类目录
    /// </summary>
    public void RepositionCatalog()
    {
        if (_subcatalogTable != null)
        {
            _subcatalogTable.repositionNow = true;
            _subcatalogTable.Reposition();
        }

        if (_parentCatalog != null)
        {
            _parentCatalog.RepositionCatalog();
        }
    }

    private TradingHallCatalog GenerateCatalogSlot(int catalogLevel, long catalogId)
    {
        // Runs before every AddChild, including after the pool was cleared by ClearCatalogData at
        // the start of GenerateSubCatalog.
        _itemPool.Initialize(_subcatalogItemPrefab, _subcatalogItemRoot);
        var go = _itemPool.AddChild(_subcatalogTable.gameObject);
        NGUITools.SetActive(go, true);

        var catalog = go.GetComponent<TradingHallCatalog>();
        // The child is one level deeper, so its SetData fills the label from the next level's
        // table.
        catalog.SetData(catalogLevel, catalogId);
        return catalog;
    }

    private void GenerateSubCatalog()
    {
        // Clearing first keeps a repeated expand from adding the same index keys twice.
        ClearCatalogData();

        List<long> catalogList = null;
        // Level 1 lists level 2 ids under its own id; level 2 needs both its parent's id and its
        // own to list level 3 ids; level 3 and any other level keep a null list and build nothing.
        switch (_catalogLevel)
        {
            case 1:
                catalogList = ConfigManager.inst.DB_ExchangeHall.GetCatalog2List(_catalogId);
                break;
            case 2:
                if (_parentCatalog != null)
                {
                    catalogList = ConfigManager.inst.DB_ExchangeHall.GetCatalog3List(_parentCatalog.CatalogId, _catalogId);
                }
                break;
        }
        if (catalogList != null)
        {
            for (int i = 0; i < catalogList.Count; i++)
            {
                // Ids of zero or below are skipped, but the index i is still used as the key.
                if (catalogList[i] > 0)
                {
                    var catalog = GenerateCatalogSlot(_catalogLevel + 1, catalogList[i]);
                    _catalogItemDict.Add(i, catalog);
                }
            }
        }
    }
}
