/*
 * Shows one time-limited artifact offer, or an empty-slot node when it has no data. SetData stores
 * the offer, remembers the default price color, subscribes to the per-second Oscillator event and
 * draws the card, and ClearData drops that subscription. Buying checks gold first, then opens a
 * confirmation with the config's initial price and the sale price. After the purchase completes,
 * it re-reads the sale list and redraws the same slot.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArtifactSpecialSaleItemRenderer : MonoBehaviour
{
    public UILabel timeLimitedText;
    public UILabel artifactName;
    public UILabel artifactLeftAmountText;
    public UILabel artifactNormalPriceText;
    public UILabel artifactSpecialPriceText;
    public UILabel artifactNoSpecialPriceText;
    public UITexture artifactTexture;
    public UITexture artifactFrame;

    public UIButton normalPriceButton;
    public UIButton specialPriceButton;

    public GameObject artifactDetailNode;
    public GameObject noArtifactSaleNode;

    private ArtifactSpecialSaleData _specialSaleData;
    /// <summary>
    /// This is the default price color, read in SetData and restored whenever the player can afford
    /// a price.
    /// </summary>
    private Color _priceOriginColor;

    #region public
    public void SetData(ArtifactSpecialSaleData specialSaleData)
    {
        _specialSaleData = specialSaleData;
        _priceOriginColor = artifactNoSpecialPriceText.color;
        AddEventHandler();
        UpdateUI();
    }

    public void ClearData()
    {
        RemoveEventHandler();
    }

    public void OnBuyBtnPressed()
    {
        if (_specialSaleData == null)
            return;

        // With too little gold, the IAP store opens instead of the confirmation, for example 2,000
        // gold against a price of 3,500.
        if (PlayerData.inst.userData.currency.gold < _specialSaleData.Price)
        {
            OperationTrace.TraceClickGetMoreButton(name);
            Utils.ShowIAPStore(null);
            return;
        }

        ArtifactShopInfo shopInfo = ConfigManager.inst.DB_ArtifactShop.Get(_specialSaleData.ConfigId);
        // Without a config entry, the initial price passed on is 0.
        ArtifactSalePayload.Instance.ShowArtifactBuyConfirm(_specialSaleData.ConfigId, shopInfo != null ? shopInfo.initialPrice : 0, _specialSaleData.Price, delegate {
            List<ArtifactSpecialSaleData> list = ArtifactSalePayload.Instance.GetArtifactSpecialSaleDataList();
            if (list != null)
            {
                // The predicate reads the old data's Slot, because the field is reassigned only
                // after Find returns. If that slot is gone, or the list is null, the card switches
                // to the empty node.
                _specialSaleData = list.Find(x => x.Slot == _specialSaleData.Slot);
            }
            else
            {
                _specialSaleData = null;
            }
            UpdateUI();
        });
    }

    public void OnArtifactPressed()
    {
        if (_specialSaleData != null)
        {
            ArtifactSalePayload.Instance.ShowArtifactDetail(_specialSaleData.ArtifactId);
        }
    }
    #endregion

    #region private
    private void UpdateUI()
    {
        NGUITools.SetActive(artifactDetailNode, _specialSaleData != null);
        NGUITools.SetActive(noArtifactSaleNode, _specialSaleData == null);
        if (_specialSaleData == null)
            return;

        ArtifactShopInfo shopInfo = ConfigManager.inst.DB_ArtifactShop.Get(_specialSaleData.ConfigId);
        if (shopInfo != null)
        {
            artifactNormalPriceText.text = artifactNoSpecialPriceText.text = Utils.FormatThousands(shopInfo.initialPrice.ToString());
            artifactNoSpecialPriceText.color = PlayerData.inst.userData.currency.gold < shopInfo.initialPrice ? Color.red : _priceOriginColor;
            // Only one button shows: the normal one when the prices match, for example 5,000 and
            // 5,000, and the special one otherwise, for example 5,000 against 3,500.
            NGUITools.SetActive(normalPriceButton.gameObject, shopInfo.initialPrice == _specialSaleData.Price);
            NGUITools.SetActive(specialPriceButton.gameObject, shopInfo.initialPrice != _specialSaleData.Price);
        }

        artifactSpecialPriceText.text = Utils.FormatThousands(_specialSaleData.Price.ToString());
        artifactSpecialPriceText.color = PlayerData.inst.userData.currency.gold < _specialSaleData.Price ? Color.red : _priceOriginColor;

        var param = new Dictionary<string, string>();
        // The count is wrapped in an NGUI color tag that changes at zero or less, then passed as
        // parameter "0" to the localized text.
        param.Add("0", (_specialSaleData.LeftAmount > 0 ? "[CFCFCF]" : "[FF0000]") + Utils.FormatThousands(_specialSaleData.LeftAmount.ToString()) + "[-]");
        artifactLeftAmountText.text = I2.Loc.ScriptLocalization.GetWithPara("artifact_temp_remaining_num", param, true);
        // Remaining time is the end timestamp minus server time, so 7,200 minus 3,600 leaves 3,600
        // seconds.
        timeLimitedText.text = Utils.FormatTime(_specialSaleData.EndTime - NetServerTime.inst.ServerTimestamp, true, false, true);

        ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_specialSaleData.ArtifactId);
        if (artifactInfo != null)
        {
            artifactName.text = artifactInfo.Name;
            BuilderFactory.Instance.HandyBuild(artifactFrame, artifactInfo.TimeLimitedArtifactFramePath, null, true);
            BuilderFactory.Instance.HandyBuild(artifactTexture, artifactInfo.ImagePath, null, true);
        }


        // Both buttons are disabled once no stock remains, while the card stays visible.
        normalPriceButton.isEnabled = specialPriceButton.isEnabled = _specialSaleData.LeftAmount > 0;
    }

    #region EventHandler
    private void OnSecondEvent(int time)
    {
        if (_specialSaleData == null)
            return;

        timeLimitedText.text = Utils.FormatTime(_specialSaleData.EndTime - NetServerTime.inst.ServerTimestamp, true, false, true);
    }
    #endregion

    #region private
    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecondEvent;
    }

    private void RemoveEventHandler()
    {
        Oscillator.Instance.secondEvent -= OnSecondEvent;
    }
    #endregion
    #endregion
}
