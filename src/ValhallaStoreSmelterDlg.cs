/*
 * Runs the smelting dialog: the player picks owned items, sees the valor coin they would yield,
 * and sends them to the server in one request. The picks live in
 * ValhallaPayload.Instance.SmelterItemDict, which maps an item id to a picked count. This dialog
 * clears that map on open, the pick popup adds to it, and a picked slot's cancel removes from it.
 * Each of those changes is announced through OnSmelterDataChanged, which the dialog and every pick
 * slot listen to. Category buttons choose which config entries the pick view lists, while the
 * smelter view shows the current picks.
 */
using DB;
using System.Collections.Generic;
using System.Collections;
using UI;
using UnityEngine;


public class ValhallaStoreSmelterDlg : Dialog
{
    [SerializeField] private UILabel _dlgTitle;
    [SerializeField] private UILabel _labelValor;
    [SerializeField] private UITexture _textureValor;
    [SerializeField] private UILabel _labelSmelterValor;
    [SerializeField] private UITexture _textureSmelterValor;
    [SerializeField] private UIButton _buttonSmelter;
    [SerializeField] private UIScrollView _categoryScrollView;
    [SerializeField] private UITable _categoryTable;
    [SerializeField] private GameObject _categoryPrefab;
    [SerializeField] private ValhallaStoreSmelterView _smelterView;
    [SerializeField] private ValhallaStoreSmelterPickView _smelterPickView;

    /// <summary>
    /// Category buttons keyed -1 for the "all" entry and by config list index for the rest. Indices
    /// of categories with no config entry are skipped, so the keys can have gaps; the map is only
    /// iterated, never looked up by key.
    /// </summary>
    private Dictionary<int, Category> _categoryDict = new Dictionary<int, Category>();
    private GameObjectPool _itemPool = new GameObjectPool();
    /// <summary>
    /// Either the string "all" or the id a Category button passes back. It is handed to the pick
    /// view so a refresh after smelting keeps the same filter.
    /// </summary>
    private object _currentCategoryId = "all";

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // Starts every opening with no picks, so counts from an earlier visit are neither shown
        // nor sent.
        ValhallaPayload.Instance.SmelterItemDict.Clear();

        _dlgTitle.text = Utils.XLAT("id_hero_hall_exchange");
        UpdateCurrency();
        UpdateSmelterCurrency();
        UpdateCategory();
        // Matches the "all" button that UpdateCategory has just created.
        UpdateUI("all");
        UpdateButtonStatus();
        AddEventHandler();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        ClearCategory();
        RemoveEventHandler();
        _smelterView.Hide();
        _smelterPickView.Hide();
    }

    private void AddEventHandler()
    {
        ValhallaPayload.Instance.OnSmelterDataChanged += OnSmelterDataChanged;
        DBManager.inst.DB_User.onDataChanged += OnUserDataChanged;
    }

    private void RemoveEventHandler()
    {
        ValhallaPayload.Instance.OnSmelterDataChanged -= OnSmelterDataChanged;
        DBManager.inst.DB_User.onDataChanged -= OnUserDataChanged;
    }

    /// <summary>
    /// The argument is ignored and the picked list is redrawn from the shared map. Pick slots
    /// refresh themselves through their own subscription, so the pick view is not rebuilt here.
    /// </summary>
    private void OnSmelterDataChanged(AllianceHeroHallSmelterInfo smelterInfo)
    {
        _smelterView.Show();
        UpdateSmelterCurrency();
        UpdateButtonStatus();
    }

    private void OnUserDataChanged(long userId)
    {
        if (userId == PlayerData.inst.uid)
        {
        }
    }

    private void UpdateButtonStatus()
    {
        // Smelting is allowed only when at least one item has been picked.
        _buttonSmelter.isEnabled = ValhallaPayload.Instance.SmelterItemDict.Count > 0;
    }

    private void UpdateCurrency()
    {
        _labelValor.text = Utils.FormatThousands(PlayerData.inst.userData.ValorCoin.ToString());
        BuilderFactory.Instance.HandyBuild(_textureValor, ValhallaPayload.Instance.ValorCoinImagePath, null);
    }

    private void UpdateSmelterCurrency()
    {
        _labelSmelterValor.text = "x" + Utils.FormatThousands(GetTotalSmelterCount().ToString());
        BuilderFactory.Instance.HandyBuild(_textureSmelterValor, ValhallaPayload.Instance.ValorCoinImagePath, null);
    }

    /// <summary>
    /// Sums price times picked count over all picks. For example, an item priced 3 picked 4 times
    /// plus one priced 10 picked once gives 22. Items with no config entry add nothing.
    /// </summary>
    private long GetTotalSmelterCount()
    {
        long count = 0;
        foreach (var pair in ValhallaPayload.Instance.SmelterItemDict)
        {
            var smelterInfo = ConfigManager.inst.DB_AllianceHeroHallSmelter.GetByItemId(pair.Key);
            if (smelterInfo != null)
            {
                count += smelterInfo.rewardValorCoinPriceValue * pair.Value;
            }
        }

        return count;
    }

    public void OnSmelterButtonClick()
    {
        Hashtable goods = new Hashtable();
        foreach (var pair in ValhallaPayload.Instance.SmelterItemDict)
        {
            goods.Add(pair.Key, pair.Value);
        }

        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("goods", goods);

        // Computed before sending because the success callback clears the picks the total is based
        // on.
        long totalSmelteValor = GetTotalSmelterCount();
        MessageHub.inst.GetPortByAction("AllianceStore:smeltingGoods").SendRequest(postData, (ret, data) =>
        {
            // The Unity null check skips the update when the dialog was destroyed while the
            // request was pending. A failed request leaves the picks in place, so the player can
            // send them again.
            if (ret && this != null)
            {
                ValhallaPayload.Instance.SmelterItemDict.Clear();
                ValhallaPayload.Instance.ShowCollectEffect(ValhallaPayload.Instance.ValorCoinImagePath, totalSmelteValor);
                _smelterView.Show();
                // Rebuilt with the current filter so that items used up by the smelt drop out of
                // the list.
                _smelterPickView.Show(_currentCategoryId);
                UpdateSmelterCurrency();
                UpdateButtonStatus();
                // The owned valor balance is refreshed only after 2.5 seconds, again guarded in
                // case the dialog is gone by then.
                Utils.ExecuteInSecs(2.5f, () =>
                {
                    if (this != null)
                    {
                        UpdateCurrency();
                    }
                });
            }
        });
    }

    private void UpdateUI(object categoryId)
    {
        _currentCategoryId = categoryId;
        _smelterPickView.Show(categoryId);
        _smelterView.Show();
    }

    /// <summary>
    /// Rebuilds the category buttons: an "all" button first, then one per category id from the
    /// smelter config that also has an entry in the category config.
    /// </summary>
    private void UpdateCategory()
    {
        ClearCategory();

        var category = GenerateCategory();
        category.SetData("all", "item_uppercase_all_title");
        _categoryDict.Add(-1, category);

        List<long> categoryIdList = ConfigManager.inst.DB_AllianceHeroHallSmelter.GetSmelterCategoryIdList();
        for (int i = 0; i < categoryIdList.Count; ++i)
        {
            var categoryInfo = ConfigManager.inst.DB_AllianceHeroHallCategory.Get(categoryIdList[i]);
            if (categoryInfo != null)
            {
                category = GenerateCategory();
                category.SetData(categoryIdList[i], categoryInfo.name);
                _categoryDict.Add(i, category);
            }
        }

        RepositionCategory();
    }

    private void ClearCategory()
    {
        foreach (var pair in _categoryDict)
        {
            // Unsubscribing before the object goes back to the pool keeps a reused button from
            // calling this handler twice.
            pair.Value.OnCategoryClicked -= OnCategoryClicked;
            GameObject obj = pair.Value.gameObject;
            obj.SetActive(false);
            _itemPool.Release(obj);
        }

        _categoryDict.Clear();
        _itemPool.Clear();
    }

    private void RepositionCategory()
    {
        _categoryTable.repositionNow = true;
        _categoryTable.Reposition();
        _categoryScrollView.ResetPosition();
    }

    private Category GenerateCategory()
    {
        _itemPool.Initialize(_categoryPrefab, _categoryTable.gameObject);
        GameObject obj = _itemPool.AddChild(_categoryTable.gameObject);
        obj.SetActive(true);
        Category category = obj.GetComponent<Category>();
        category.OnCategoryClicked += OnCategoryClicked;

        return category;
    }

    /// <summary>
    /// Selecting a category rebuilds both lists; picks made under another category stay in the
    /// shared map.
    /// </summary>
    private void OnCategoryClicked(object categoryId)
    {
        _currentCategoryId = categoryId;
        UpdateUI(_currentCategoryId);
    }
}
