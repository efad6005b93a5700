using UnityEngine;

/// <summary>
/// One requirement row of the construction screens: its icon, "owned/needed" text, name, whether it
/// is met, and a get-more (or go-to) button with its label; item rows keep the shop entry and item
/// the button buys.
/// </summary>
public class ConstructionRequirementBtn : MonoBehaviour
{
    public UITexture mIcon;
    public UILabel mValue;
    public UILabel mName;
    public GameObject mMet;
    public GameObject mUnmet;
    public GameObject mGetMoreBtn;
    public UILabel mBtnLabel;
    public UITexture mBackImage;

    private ShopStaticInfo _shopInfo;
    private ItemStaticInfo _itemInfo;
    private double _amount;
    private double _need;

    /// <summary>
    /// Fills the row; the button shows only for an unmet row that has one.
    /// </summary>
    public void SetDetails(string icon, string value, string name, bool met, bool showButton)
    {
        SetDetails2(icon, value, name, met, !met, showButton && !met, null);
    }

    /// <summary>
    /// Fills the row, choosing each of the met mark, the unmet mark and the button; a label text
    /// replaces the button's.
    /// </summary>
    public void SetDetails2(string icon, string value, string name, bool showMet, bool showUnmet, bool showButton, string label)
    {
        if (mIcon != null && !string.IsNullOrEmpty(icon))
        {
            BuilderFactory.Instance.HandyBuild(mIcon, icon, null, true, false, string.Empty);
        }
        if (mValue != null)
        {
            mValue.text = value ?? string.Empty;
        }
        if (mName != null)
        {
            mName.text = name ?? string.Empty;
        }
        Utils.SetActive(mMet, showMet);
        Utils.SetActive(mUnmet, showUnmet);
        Utils.SetActive(mGetMoreBtn, showButton);
        if (!string.IsNullOrEmpty(label))
        {
            SetLabel(label);
        }
    }

    public void SetLabel(string label)
    {
        if (mBtnLabel != null)
        {
            mBtnLabel.text = label ?? string.Empty;
        }
    }

    public void SetBackImage(string path)
    {
        if (mBackImage != null && !string.IsNullOrEmpty(path))
        {
            BuilderFactory.Instance.HandyBuild(mBackImage, path, null, true, false, string.Empty);
        }
    }

    public void SetShopInfo(ShopStaticInfo shopInfo)
    {
        _shopInfo = shopInfo;
    }

    public ShopStaticInfo GetShopInfo()
    {
        return _shopInfo;
    }

    public void SetItemInfo(ItemStaticInfo itemInfo)
    {
        _itemInfo = itemInfo;
    }

    public ItemStaticInfo GetItemInfo()
    {
        return _itemInfo;
    }

    public void SetRequirement(double amount, double need)
    {
        _amount = amount;
        _need = need;
    }

    public double GetAmount()
    {
        return _amount;
    }

    /// <summary>
    /// What is still missing: needed less owned, never below zero.
    /// </summary>
    public double GetNeeded()
    {
        return _need > _amount ? _need - _amount : 0;
    }

    private void OnDestroy()
    {
        if (mIcon != null && BuilderFactory.Instance != null)
        {
            BuilderFactory.Instance.Release(mIcon);
        }
    }
}
