/*
 * Shows a purchase confirmation for one artifact shop entry. OnShow copies the shop id, both
 * prices and the completion callback from its Parameter, fixes the buy count at 1 and fills the
 * name, description, images and price labels from config data. Pressing buy sends a purchase
 * through ArtifactSalePayload. On success it runs the stored callback, plays a sound and a toast
 * when the artifact config is found, and closes the popup. On a failed request nothing happens and
 * the popup stays open.
 */
using DB;
using I2.Loc;
using System;
using UI;
using UnityEngine;

public class ArtifactConfirmBuyPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public long artifactShopId;
        public long normalPrice;
        /// <summary>
        /// A negative value means there is no special price, and UpdateUI then shows the no-special
        /// price row; -1 is also the default ShowArtifactBuyConfirm passes.
        /// </summary>
        public long specialPrice = -1;
        public System.Action onBuyFinished;
    }

    /// <summary>
    /// The quantity sent with every purchase. OnShow sets the slider and input to 1 and disables
    /// the slider, so the shown count always matches what is bought.
    /// </summary>
    private const int ARTIFACT_BUY_MAX_COUNT = 1;

    public UILabel artifactName;
    public UILabel artifactDesc;
    public UITexture artifactTexture;
    public UITexture artifactFrame;
    public UIInput buyCountInput;
    public UISlider buyCountSlider;
    public UILabel artifactNormalPrice;
    public UILabel artifactSpecialPrice;
    public UILabel artifactNoSpecialPrice;

    private long _artifactShopId;
    private long _normalPrice;
    private long _specialPrice;
    private Action _onBuyFinished;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // When the parameter is not a Parameter, the fields keep whatever values an earlier show
        // of this same instance left in them.
        Parameter buyConfirmParam = orgParam as Parameter;
        if (buyConfirmParam != null)
        {
            _artifactShopId = buyConfirmParam.artifactShopId;
            _normalPrice = buyConfirmParam.normalPrice;
            _specialPrice = buyConfirmParam.specialPrice;
            _onBuyFinished = buyConfirmParam.onBuyFinished;
        }

        buyCountSlider.value = 1;
        buyCountSlider.enabled = false;
        buyCountInput.value = 1.ToString();
        UpdateUI();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnBuyBtnPressed()
    {
        // The callback runs when the server answers. onBuyFinished is called before the config
        // lookups, so the caller is notified even when the shop or artifact entry is missing and
        // no toast is shown.
        ArtifactSalePayload.Instance.BuyLimitedArtifact(_artifactShopId, ARTIFACT_BUY_MAX_COUNT, (ret, data) =>
        {
            if (ret)
            {
                if (_onBuyFinished != null)
                    _onBuyFinished();
                ArtifactShopInfo shopInfo = ConfigManager.inst.DB_ArtifactShop.Get(_artifactShopId);
                if (shopInfo != null)
                {
                    ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(shopInfo.artifactId);
                    if (artifactInfo != null)
                    {
                        AudioManager.Instance.StopAndPlaySound("sfx_item_buy");
                        ToastManager.Instance.AddBasicToast(artifactInfo.ImagePath, "toast_item_buy_item_title", "toast_artifact_buy_success").SetPriority(-1);
                    }
                }
                // Closing happens on every successful purchase, whether or not the toast could be
                // shown.
                OnCloseBtnPressed();
            }
        });
    }

    /// <summary>
    /// The two price rows are mutually exclusive. With normal 500 and special 300, the normal row
    /// shows. With special -1 or special 500, only the no-special row shows.
    /// </summary>
    private void UpdateUI()
    {
        //normal
        NGUITools.SetActive(artifactNormalPrice.transform.parent.gameObject, _specialPrice != _normalPrice && _specialPrice >= 0);
        //no sepcial
        NGUITools.SetActive(artifactNoSpecialPrice.transform.parent.gameObject, _specialPrice == _normalPrice || _specialPrice < 0);

        ArtifactShopInfo shopInfo = ConfigManager.inst.DB_ArtifactShop.Get(_artifactShopId);
        if (shopInfo != null)
        {
            ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(shopInfo.artifactId);
            if (artifactInfo != null)
            {
                artifactName.text = artifactInfo.Name;
                // Artifacts with this active effect get a formatted description built from
                // deleteTypeParam and activeEffectValue truncated to an int; all others use the
                // plain Description.
                if (artifactInfo.activeEffect == "magic_source_stone")
                {
                    artifactDesc.text = artifactInfo.GetSpecialDescription(new object[] { artifactInfo.deleteTypeParam, (int)artifactInfo.activeEffectValue });
                }
                else
                {
                    artifactDesc.text = artifactInfo.Description;
                }
                BuilderFactory.Instance.HandyBuild(artifactFrame, artifactInfo.TimeLimitedArtifactFramePath, null);
                BuilderFactory.Instance.HandyBuild(artifactTexture, artifactInfo.ImagePath, null);
            }
        }

        // Both normal-price labels get the same thousands-formatted normal price. The special
        // label is filled even while its row is hidden, for example with "-1".
        artifactNoSpecialPrice.text = artifactNormalPrice.text = Utils.FormatThousands(_normalPrice.ToString());
        artifactSpecialPrice.text = Utils.FormatThousands(_specialPrice.ToString());
    }
}
