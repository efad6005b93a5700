/*
 * One row of the exchange shop, showing the item icon, the localized name coloured by quality, and
 * the coin price. The price turns red when the player's coins fall short. Pressing exchange opens
 * the quantity popup for this entry when at least one unit is affordable; otherwise it shows a
 * toast naming the coin.
 */
using Elements;
using UI;
using UnityEngine;

public class MerlinExchangeSlot : MonoBehaviour
{
    [SerializeField]
    private ItemIconRenderer _itemIcon;
    [SerializeField]
    private UILabel _labelItemName;
    [SerializeField]
    private UILabel _labelCoinNeed;
    [SerializeField]
    private UITexture _textureMerlinCoin;

    

    private MerlinTrialsShopInfo _shopInfo;
    private Color _coinCountColor;
    public void SetData(MerlinTrialsShopInfo shopInfo)
    {
        _shopInfo = shopInfo;
        // The label's current colour is kept so UpdateUI can restore it when the price becomes
        // affordable again.
        _coinCountColor = _labelCoinNeed.color;
        UpdateUI();
    }

    /// <summary>
    /// Re-runs UpdateUI so the price colour follows a change in the player's coins.
    /// </summary>
    public void RefreshUI()
    {
        UpdateUI();
    }

    public void OnExchangePressed()
    {
        if (_shopInfo == null)
        {
            return;
        }

        if (PlayerData.inst.userData.MerlinCoin >= _shopInfo.price)
        {
            UIManager.inst.OpenPopup("MerlinTrials/MerlinExchangePopup", new MerlinExchangePopup.Parameter()
            {
                shopInfo = _shopInfo
            });
        }
        else
        {
            System.Collections.Generic.Dictionary<string, string> para = new System.Collections.Generic.Dictionary<string, string>();
            // The coin name fills placeholder 0 of the localized toast text.
            para.Add("0", MerlinTrialsPayload.Instance.MerlinCoinName);

            UIManager.inst.toast.Show(I2.Loc.ScriptLocalization.GetWithPara("toast_insufficient_items_cannot_buy", para, true), null, 3f, true);
        }


    }

    private void UpdateUI()
    {
        if (_shopInfo == null)
        {
            return;
        }
        _itemIcon.SetData(_shopInfo.itemId, string.Empty, true);
        _labelCoinNeed.text = Utils.FormatThousands(_shopInfo.price.ToString());
        _labelCoinNeed.color = PlayerData.inst.userData.MerlinCoin >= _shopInfo.price ? _coinCountColor : Color.red;
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(_shopInfo.itemId);
        if (item != null)
        {
            _labelItemName.text = item.LocName;
            EquipmentManager.Instance.ConfigQualityLabelWithColor(_labelItemName, item.Quality);
        }

        BuilderFactory.Instance.HandyBuild(_textureMerlinCoin, MerlinTrialsPayload.Instance.MerlinCoinImagePath);
    }
}
