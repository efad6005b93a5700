/*
 * Shows one sale item of a seven-day day and handles buying it. CheckStatus rereads the remaining
 * count from the server and sets the buy button, status text and colour, grey state, stock label
 * and discount tag. It runs after SetData, on each DB_SevenDays change and after a successful
 * purchase. OnUserDataUpdate colours prices red when they exceed the player's gold, and
 * OnBuyHandler checks stock and gold before it opens the buy popup.
 */
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;
using DB;

public class SevenDaysStoreItemRenderer:MonoBehaviour
{
	private DB.SaleItemData _data;
    private long _day;
	public ItemIconRenderer itemRenderer;
	public UILabel itemName;
	public UIButton buyBt;
	public GameObject discountGo,normal;
	public UILabel status;
	public GameObject gayGo,statusGo;
	public UILabel price,discountPrice,normalPrice,storageLabel,discount;
	public Color normalColor;
	/// <summary>
	/// Set in OnDestroy so that events or a purchase reply arriving after destruction leave the
	/// slot alone.
	/// </summary>
	bool _isDestroy;

	public void SetData(long day, DB.SaleItemData data)
	{
	    // A slot given the same day and the same item refreshes only its status.
	    if (_day == day && object.ReferenceEquals(_data, data))
	    {
	        CheckStatus();
            return;
	    }
        _day = day;
        _data = data;
        UpdateUI();
        CheckStatus();
	}

	void CheckStatus()
	{
	    if (_isDestroy)
	    {
	        return;
	    }
        _data.Remain = DBManager.inst.DB_SevenDays.GetSaleItemDataRemain(_day, _data.ItemId, _data.MaxCount);
        string statusKey = "event_7_days_sale_not_started";
        bool expired = false;
        bool active = false;
        bool sellOut = false;
        // A zero or negative Discount means no discount, so the plain price block and the 'hot'
        // tag show instead of the discount block.
        bool noDiscount = _data.Discount <= 0;
        Color _color = Color.green;
        SevenDaysData sevenDaysData = DBManager.inst.DB_SevenDays.GetSevenDaysData(_day);
        SevenDayRewardInfo info = ConfigManager.inst.DB_SevenDayRewards.GetRewardInfo(_day);
        string storageKey = "tag_in_stock";
        Dictionary<string, string> from = new Dictionary<string, string>();
        string perfix = string.Empty;
        if (sevenDaysData != null)
        {
            _color = Color.green;
            _data.Remain = DBManager.inst.DB_SevenDays.GetSaleItemDataRemain(_day, _data.ItemId, _data.MaxCount);
            active = sevenDaysData.IsStart;
            sellOut = _data.Remain <= 0;
            // Expired greys the icon, and it also covers a remaining count of exactly 0 on a day
            // that is still open.
            expired = sevenDaysData.IsExpired;
            if(!expired)
            {
                expired = _data.Remain == 0;
            }
            // Buying needs the day started, stock left and the day not expired. Whenever the
            // button is hidden, statusGo shows the status text in its place.
            if (!sevenDaysData.IsStart)
            {
                _color = Color.red;
                NGUITools.SetActive(buyBt.gameObject, false);

            }
            else
            {
                _color = Color.green;
                NGUITools.SetActive(buyBt.gameObject, !sellOut && !sevenDaysData.IsExpired);
            }

            if (sellOut)
            {
                statusKey = "id_uppercase_sold_out";
                _color = Color.red;
                perfix = string.Empty;
                
            }
            // This check comes after the sold-out one, so an expired day reads expired even when
            // it is sold out.
            if (sevenDaysData.IsExpired)
            {
                statusKey = "id_expired";
                _color = Color.red;
            }
        }
        else
        {
            NGUITools.SetActive(buyBt.gameObject, false);
        }
        NGUITools.SetActive(statusGo, !buyBt.gameObject.activeSelf);
        if (expired)
        {
            GreyUtility.Grey(itemRenderer.gameObject);
        }
        else
        {
            GreyUtility.Normal(itemRenderer.gameObject);
        }

        status.text = ScriptLocalization.Get(statusKey, true);
        status.color = _color;
        NGUITools.SetActive(normal, noDiscount);
        NGUITools.SetActive(discountGo, !noDiscount);
        // The stock label takes the remaining count as its parameter.
        from.Add("0", perfix + _data.Remain + string.Empty);
        storageLabel.text = ScriptLocalization.GetWithPara(storageKey, from, true);
        price.text = normalPrice.text = _data.Discount.ToString();
        discountPrice.text = _data.NowPrice.ToString();
        // Recolours the prices against the player's gold using the values just written.
        OnUserDataUpdate(PlayerData.inst.uid);
	    statusKey = "id_uppercase_hot";
	    from.Clear();
        // With a discount, the tag shows 100 minus the rounded-up Price / Discount ratio as a
        // percentage.
        if (_data.Discount > 0)
        {
            statusKey = "tag_percentage_off";
            int dicountNum=Mathf.CeilToInt(_data.Price / _data.Discount *100);
            dicountNum = 100 - dicountNum;
            from.Add("0",dicountNum.ToString());
        }
	    discount.text = ScriptLocalization.GetWithPara(statusKey, from, true);
	}

    void OnDestroy()
    {
        _isDestroy = true;
    }

    
	
	void OnBuyCallback(bool success,object result)
	{
	    if (success)
	    {
	        CheckStatus();
	    }
	}
    void OnEnable()
    {
        DBManager.inst.DB_SevenDays.onDataChanged += OnDataChange;
        DBManager.inst.DB_User.onDataUpdate+=OnUserDataUpdate;
    }

    void OnUserDataUpdate(long uid)
    {
        if (PlayerData.inst.uid == uid)
        {
            Color c = normalColor;
            // NowPrice sets the colour of the price and discounted price, and Price sets the plain
            // price colour; each turns red when it exceeds the player's gold.
            if (_data.NowPrice > PlayerData.inst.userData.currency.gold)
            {
                c = Color.red;
            }
            price.color = discountPrice.color = c;
            c = normalColor;
            if (_data.Price > PlayerData.inst.userData.currency.gold)
            {
                c = Color.red;
            }
            normalPrice.color = c;
        }

    }

    void OnDisable()
    {
        if (GameEngine.IsAvailable)
        {
            DBManager.inst.DB_SevenDays.onDataChanged -= OnDataChange;
            DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdate;
        }
    }

    void OnDataChange(long config_id)
    {
        CheckStatus();
    }

    public void OnBuyHandler()
    {
        if (_data.Remain <= 0)
        {
            return;
        }
        // With too little gold, the not-enough-gold tip opens instead of the popup; otherwise the
        // popup caps the amount at the remaining stock, at NowPrice each.
        int gold = _data.NowPrice;
        if (gold > PlayerData.inst.userData.currency.gold)
        {
            OperationTrace.TraceClickGetMoreButton(name);
            Utils.ShowNotEnoughGoldTip();
            return;
        }
        ItemUseOrBuyPopup.Parameter parameter = new ItemUseOrBuyPopup.Parameter();
        parameter.item_id = _data.ItemId;
        parameter.maxCount = _data.Remain;
        parameter.price = _data.NowPrice;
        parameter.type = ItemUseOrBuyPopup.Parameter.Type.BuyItem;
        // A successful purchase reruns CheckStatus so the new remaining count shows.
        parameter.onUseOrBuyCallBack = OnBuyCallback;
        UIManager.inst.OpenPopup("ItemUseOrBuyPopup", parameter);
    }

	void UpdateUI()
	{
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(_data.ItemId);
        // An item missing from config leaves the name and icon unchanged.
        if (info == null)
        {
            return;
        }
        var icon = new IconData(info.ImagePath, new[] { info.LocName });
        itemName.text = info.LocName;
        itemRenderer.SetData(_data.ItemId,string.Empty,false);
	}
}
