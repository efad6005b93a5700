/*
 * Draws the player's sell shelf as a list of pooled slot widgets. TradingHallSellGoodView can
 * refetch the sell list first. It sorts the list with expired listings first and then by expiry
 * time, creates one TradingHallSellGoodSlot per entry from a GameObjectPool, and shows how many
 * shelf places are used out of the maximum. Each slot shows its name, enhancement, price, count
 * and icon, and shows retrieve or re-list buttons depending on whether the listing is still valid.
 * The view and each slot redraw every second through Oscillator.secondEvent, and the view also
 * rebuilds when TradingHallPayload raises OnSellDataUpdated. Both remove their handlers in
 * OnDisable.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DB;
using UI;
using I2.Loc;

public class TradingHallSellGoodSlot : MonoBehaviour
{
    [SerializeField]
    UILabel _labelItemName;
    [SerializeField]
    UILabel _labelItemUnitPrice;
    [SerializeField]
    UILabel _labelItemCount;
    [SerializeField]
    UILabel _labelEquipmentEnhanced;
    [SerializeField]
    GameObject _itemInvalidNode;
    [SerializeField]
    ItemIconRenderer _itemIconRenderer;
    [SerializeField]
    public UIButton _buttonValidRetrieve;
    [SerializeField]
    UIButton _buttonInvalidRetrieve;
    [SerializeField]
    UIButton _buttonAgainSell;

    /// <summary>
    /// Set by SetData; OnEnable re-adds the timer handler only once this is set.
    /// </summary>
    TradingHallData.SellGoodData _sellGoodData;
    int _sellIndex;

    public Action OnShelfGoodSuccess;

    public void SetData(TradingHallData.SellGoodData sellGoodData, int sellIndex = 0)
    {
        _sellGoodData = sellGoodData;
        _sellIndex = sellIndex;
        // Pooled slots receive SetData many times, so the handler is removed before it is added to
        // keep only one.
        Oscillator.Instance.secondEvent -= OnSecondEvent;
        Oscillator.Instance.secondEvent += OnSecondEvent;
        UpdateUI();
    }

    public void ClearData()
    {
        Oscillator.Instance.secondEvent -= OnSecondEvent;
    }

    void OnEnable()
    {
        if (_sellGoodData != null)
        {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
            Oscillator.Instance.secondEvent += OnSecondEvent;
        }
    }

    void OnDisable()
    {
        ClearData();
    }

    public void OnRetrieveBtnPressed()
    {
        if (_sellGoodData == null)
        {
            return;
        }
        // TradingHallPayload decodes the response and raises OnSellDataUpdated before this
        // callback runs, so the view rebuilds before the toast is shown.
        TradingHallPayload.Instance.RetrieveGood(_sellGoodData.ExchangeId, _sellGoodData.EquipmentId, _sellGoodData.Price, (ret, data) =>
        {
            if (ret)
            {
                TradingHallPayload.Instance.ShowBasicToast("toast_exchange_hall_expired_item_returned", _sellGoodData.ExchangeId, _sellGoodData.Amount);
            }

        });
    }

    public void OnAgainSellBtnPressed()
    {
        // Expired listings do not count toward CurrentShelfCount, so putting an expired good up
        // again needs a free live place; for example, 5 live listings out of 5 blocks it.
        if (TradingHallPayload.Instance.CurrentShelfCount >= TradingHallPayload.Instance.MaxShelfCount)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_exchange_hall_listed_items_limit"), null, 3f, true);
            return;
        }
        TradingHallSellPopup.Parameter param = new TradingHallSellPopup.Parameter()
        {
            isResell = true,
            sellGoodData = _sellGoodData,
            onSellSuccess = () =>
            {
                if (OnShelfGoodSuccess != null)
                {
                    OnShelfGoodSuccess();
                }
            }
        };
        UIManager.inst.OpenPopup("TradingHall/TradingHallSellPopup", param);
    }

    public void OnItemPress()
    {
        if (_sellGoodData == null)
        {
            return;
        }
        int enhanced = _sellGoodData.EquipmentEnhanced;
        Utils.DelayShowTip(_sellGoodData.ItemId, _itemIconRenderer.transform, _sellGoodData.EquipmentId, 0, enhanced);
    }

    public void OnItemRelease()
    {
        Utils.StopShowItemTip();
    }

    public void OnItemClick()
    {
        if (_sellGoodData == null)
        {
            return;
        }
        int enhanced = _sellGoodData.EquipmentEnhanced;
        Utils.ShowItemTip(_sellGoodData.ItemId, _itemIconRenderer.transform, _sellGoodData.EquipmentId, 0, enhanced);
    }

    #region private methods

    void UpdateUI()
    {
        if (_sellGoodData == null)
        {
            return;
        }
        var itemData = ConfigManager.inst.DB_Items.GetItem(_sellGoodData.ItemId);
        if (itemData != null)
        {
            _labelItemName.text = itemData.LocName;
            if (_sellGoodData.EquipmentEnhanced > 0)
            {
                _labelEquipmentEnhanced.text = "+" + _sellGoodData.EquipmentEnhanced.ToString();
            }
            else
            {
                _labelEquipmentEnhanced.text = string.Empty;
            }

            // The enhancement text is also appended to the name, e.g. enhancement 2 shows "+2" in
            // its own label and "Sword+2" in the name label.
            _labelItemName.text += _labelEquipmentEnhanced.text;

            if (!_sellGoodData.IsValid)
            {
                // The [FF0000]...[-] wrapper is NGUI colour markup, so the expired suffix shows in
                // red inside the name.
                _labelItemName.text += string.Format("[FF0000]({0})[-]", Utils.XLAT("id_expired"));
            }

            EquipmentManager.Instance.ConfigQualityLabelWithColor(_labelItemName, itemData.Quality);
            _labelItemUnitPrice.text = Utils.FormatThousands(_sellGoodData.Price.ToString());
            _labelItemCount.text = _sellGoodData.Amount.ToString();
            
            // UpdateUI runs every second, so the icon is set only when the item has changed.
            if (_itemIconRenderer.ItemId != _sellGoodData.ItemId)
            {
                _itemIconRenderer.SetData(_sellGoodData.ItemId, string.Empty, true);
            }
            UpdateValidStatus();
        }
    }

    void UpdateValidStatus()
    {
        if (_sellGoodData == null)
        {
            return;
        }
        // A valid listing shows only the retrieve button, and an expired one shows
        // retrieve-expired and re-list.
        NGUITools.SetActive(_buttonInvalidRetrieve.gameObject, !_sellGoodData.IsValid);
        NGUITools.SetActive(_buttonAgainSell.gameObject, !_sellGoodData.IsValid);
        NGUITools.SetActive(_buttonValidRetrieve.gameObject, _sellGoodData.IsValid);
    }

    void OnSecondEvent(int time)
    {
        if (this.gameObject != null)
        {
            UpdateUI();
        }
    }

    #endregion
}

public class TradingHallSellGoodView : MonoBehaviour
{
    [SerializeField]
    UILabel _labelSellHint;
    [SerializeField]
    GameObject _noGood2Show;
    [SerializeField]
    UIScrollView _sellScrollView;
    [SerializeField]
    UITable _sellTable;
    [SerializeField]
    GameObject _sellItemPrefab;
    [SerializeField]
    GameObject _sellItemRoot;

    Dictionary<string, string> _hintParam = new Dictionary<string, string>();
    /// <summary>
    /// Slots keyed by their index in the sorted list. An empty dictionary switches on the no-goods
    /// node.
    /// </summary>
    Dictionary<int, TradingHallSellGoodSlot> _sellItemDict = new Dictionary<int, TradingHallSellGoodSlot>();
    GameObjectPool _itemPool = new GameObjectPool();

    #region public methods

    /// <summary>
    /// With updateData set, the slots are cleared at once and the list is redrawn when the fetch
    /// returns, on success or failure. ClearSellGoodData first removes the OnSellDataUpdated
    /// handler, so the Decode inside GetSellGoods does not cause a second rebuild. The `this !=
    /// null` test uses Unity's destroyed-object check, so a view destroyed in the meantime skips
    /// the redraw.
    /// </summary>
    public void UpdateUI(bool updateData = false, bool blockScreen = false)
    {
        _labelSellHint.text = string.Empty;
        if (updateData)
        {
            ClearSellGoodData();
            TradingHallPayload.Instance.GetSellGoods(blockScreen, (ret, data) => {
                if (this != null)
                {
                    ShowSellContent();
                }
                });
        }
        else
        {
            ShowSellContent();
        }
    }

    void OnDisable()
    {
        TradingHallPayload.Instance.OnSellDataUpdated -= OnSellDataUpdated;
        Oscillator.Instance.secondEvent -= OnSecondEvent;
    }

    #endregion

    #region private methods

    void ShowSellContent()
    {
        // Clearing first is required because _sellItemDict.Add throws when an index is already
        // present.
        ClearSellGoodData();
        TradingHallPayload.Instance.OnSellDataUpdated -= OnSellDataUpdated;
        TradingHallPayload.Instance.OnSellDataUpdated += OnSellDataUpdated;
        Oscillator.Instance.secondEvent -= OnSecondEvent;
        Oscillator.Instance.secondEvent += OnSecondEvent;

        var sellGoodList = TradingHallPayload.Instance.TradingData.SellGoodDataList;
        if (sellGoodList != null)
        {
            // false sorts before true, so expired listings come first, and within each group the
            // earliest ValidTime comes first.
            sellGoodList.Sort((x, y) =>
            {
                if (x.IsValid != y.IsValid)
                {
                    return x.IsValid.CompareTo(y.IsValid);
                }
                return x.ValidTime.CompareTo(y.ValidTime);
            });
            for (int i = 0; i < sellGoodList.Count; i++)
            {
                var slot = GenerateSellGoodSlot(sellGoodList[i], i);
                _sellItemDict.Add(i, slot);
            }
        }
        RepositionSellGood();
        UpdateTipContent();
    }

    void UpdateTipContent()
    {
        _hintParam.Clear();
        _hintParam.Add("0", TradingHallPayload.Instance.CurrentShelfCount.ToString());
        _hintParam.Add("1", TradingHallPayload.Instance.MaxShelfCount.ToString());
        _labelSellHint.text = ScriptLocalization.GetWithPara("exchange_hall_sell_goods_currently_listed_amount", _hintParam);
        NGUITools.SetActive(_noGood2Show, _sellItemDict == null || _sellItemDict.Count <= 0);
    }

    public void ClearSellGoodData()
    {
        TradingHallPayload.Instance.OnSellDataUpdated -= OnSellDataUpdated;
        // Each slot removes its timer handler, is deactivated and is handed back to the pool
        // before the dictionary is emptied.
        foreach (var item in _sellItemDict)
        {
            item.Value.ClearData();
            var itemObj = item.Value.gameObject;
            itemObj.SetActive(false);
            _itemPool.Release(itemObj);
        }
        _sellItemDict.Clear();
        _itemPool.Clear();
    }
    
    void RepositionSellGood(bool resetScrollView = true)
    {
        _sellTable.repositionNow = true;
        _sellTable.Reposition();
        if (resetScrollView)
        {
            _sellScrollView.ResetPosition();
            _sellScrollView.gameObject.SetActive(false);
            _sellScrollView.gameObject.SetActive(true);
        }
    }

    TradingHallSellGoodSlot GenerateSellGoodSlot(TradingHallData.SellGoodData sellGoodData, int sellIndex)
    {
        _itemPool.Initialize(_sellItemPrefab, _sellItemRoot);
        var slotObj = _itemPool.AddChild(_sellTable.gameObject);

        NGUITools.SetActive(slotObj, true);
        var slot = slotObj.GetComponent<TradingHallSellGoodSlot>();
        slot.SetData(sellGoodData, sellIndex);

        return slot;
    }
    #endregion

    #region invoke method
    void OnSellDataUpdated()
    {
        // Rebuilds from the TradingData already held, without another request.
        if (gameObject != null)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// Each second only the count hint is refreshed here; the slots redraw themselves on their own
    /// handlers.
    /// </summary>
    void OnSecondEvent(int time)
    {
        if (this.gameObject != null)
        {
            UpdateTipContent();
        }
    }
    #endregion
}
