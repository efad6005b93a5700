/*
 * Two reusable list entries for the Valhalla store. Category is a selectable tab whose label is
 * localized from a key, optionally filled with positional arguments; a click deselects every
 * sibling Category, marks this one and reports its id. ValhallaStoreBuySlot shows one alliance
 * store entry with its shop config, valor coin price and remaining stock, and opens the purchase
 * popup when the player can afford it.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class Category : MonoBehaviour
{
	[SerializeField]
	private UILabel _labelSelected;

	[SerializeField]
	private UILabel _labelUnselected;

	public System.Action<object> OnCategoryClicked;

	private object _categoryId;

	private string _categoryNameKey;

	private bool _selected;

	/// <summary>
	/// Positional parameters keyed "0", "1", ... for GetWithPara. Only the params overload refills
	/// it, so a later call to the plain SetData keeps the arguments from an earlier call.
	/// </summary>
	private Dictionary<string, string> param = new Dictionary<string, string>();

	public void SetData(object categoryId, string categoryNameKey, bool showSelected, params string[] args)
	{
		param.Clear();
		for (int i = 0; i < args.Length; i++)
		{
			param.Add(i.ToString(), args[i]);
		}
		SetData(categoryId, categoryNameKey, showSelected);
	}

	public void SetData(object categoryId, string categoryNameKey = "", bool showSelected = false)
	{
		_categoryId = categoryId;
		_categoryNameKey = categoryNameKey;

		// The "all" tab always starts selected; other tabs only when showSelected is true.
		ResetCategory(_categoryId.ToString() == "all" || showSelected);

		UpdateUI();
	}

	public void ResetCategory(bool showSelected = false)
	{
		_selected = showSelected;
		// Selection is shown by toggling the parent object of the selected label, and _selected is
		// what blocks repeat clicks.
		NGUITools.SetActive(_labelSelected.transform.parent.gameObject, showSelected);
	}

	public void OnCategoryClick()
	{
		// Clicking the tab that is already selected does nothing, so the callback is not raised
		// again for the same id.
		if (_selected)
		{
			return;
		}

		ResetAllCategory();

		ResetCategory(true);

		if (OnCategoryClicked != null)
		{
			OnCategoryClicked(_categoryId);
		}
	}

	public void ResetAllCategory()
	{
		// Reaches every Category under the same parent, this one included; this tab is re-selected
		// right after.
		Category[] cates = transform.parent.GetComponentsInChildren<Category>();
		if (cates != null)
		{
			foreach (var cate in cates)
			{
				cate.ResetCategory(false);
			}
		}
	}

	private void UpdateUI()
	{
		if (param.Count > 0)
		{
			_labelUnselected.text = _labelSelected.text = I2.Loc.ScriptLocalization.GetWithPara(_categoryNameKey, param, true);
		}
		else {
			_labelUnselected.text = _labelSelected.text = Utils.XLAT(_categoryNameKey);
		}
	}
}

public class ValhallaStoreBuySlot : MonoBehaviour
{
    [SerializeField]
    private ItemIconRenderer _itemIcon;

    [SerializeField]
    private UILabel _labelItemName;

    [SerializeField]
    private UILabel _labelItemCount;

    [SerializeField]
    private UITexture _textureItemNeed;

    [SerializeField]
    private UILabel _labelItemNeed;

    [SerializeField]
    private UIButton _buttonBuy;

    private DB.AllianceStoreData _allianceStoreData;
    private AllianceHeroHallShopInfo _shopInfo;

    /// <summary>
    /// The label's original color is captured once, on the first SetData, because UpdateUI may
    /// later turn it red; capturing it again would keep the red.
    /// </summary>
    private Color _buttonCoinOriginColor;

    private bool _hasCoinOriginColor;

    public void SetData(DB.AllianceStoreData allianceStoreData)
    {
        _allianceStoreData = allianceStoreData;
        _shopInfo = ConfigManager.inst.DB_AllianceHeroHallShop.Get(allianceStoreData);
        if (!_hasCoinOriginColor)
        {
            _buttonCoinOriginColor = _labelItemNeed.color;
            _hasCoinOriginColor = true;
        }
        UpdateUI();
    }

    public void OnBuyItemClick()
    {
        if (_shopInfo == null)
        {
            return;
        }

        // The affordability check happens here, before the popup opens; the popup is capped at the
        // entry's remaining quantity.
        if (PlayerData.inst.userData.ValorCoin >= _shopInfo.valorCoinPrice)
        {
            UIManager.inst.OpenPopup("Valhalla/ValhallaStorePurchasePopup", new ValhallaStorePurchasePopup.Parameter()
            {
                isPick2Store = false,
                shopInfo = _shopInfo,
                maxCount = _allianceStoreData.quantity,
            });
        }
        else
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_hall_store_not_enough"), null, 3f, false);
        }
    }

    private void UpdateUI()
    {
        if (_shopInfo == null)
        {
            return;
        }

        _itemIcon.SetData(_shopInfo.itemId, string.Empty, true, 0);

        var itemCfg = ConfigManager.inst.DB_Items.GetItem(_shopInfo.itemId);
        if (itemCfg != null)
        {
            _labelItemName.text = itemCfg.LocName;
            EquipmentManager.Instance.ConfigQualityLabelWithColor(_labelItemName, itemCfg.Quality);
        }

        BuilderFactory.Instance.HandyBuild(_textureItemNeed, ValhallaPayload.Instance.ValorCoinImagePath, null, true, true, string.Empty);

        _labelItemNeed.text = Utils.FormatThousands(_shopInfo.valorCoinPrice.ToString());

        // The price turns red while the player's valor coins are below the price, otherwise it
        // keeps the captured original color.
        _labelItemNeed.color = PlayerData.inst.userData.ValorCoin >= _shopInfo.valorCoinPrice ? _buttonCoinOriginColor : Color.red;

        var param = new Dictionary<string, string>();

        // The stock number is wrapped in the first color tag when quantity > 0 and in the second
        // when it is 0 or less, then inserted into the "id_items_left" text.
        param.Add("0", string.Format(_allianceStoreData.quantity > 0 ? "[C3B35D]{0}[-]" : "[C80000]{0}[-]", _allianceStoreData.quantity.ToString()));
        _labelItemCount.text = I2.Loc.ScriptLocalization.GetWithPara("id_items_left", param, true);
    }
}
