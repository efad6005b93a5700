/*
 * Renders one shop entry with name, frame, image and price, and colours the price red while the
 * player's gold is below it. SetData stores the entry, remembers the label's current colour,
 * subscribes to user data updates and draws. ClearData unsubscribes. Pressing buy opens the IAP
 * store when gold is short; otherwise it opens the confirm popup with no special price and
 * forwards onBuyFinished.
 */
using DB;
using UI;
using UnityEngine;

public class ArtifactNormalSaleItemRenderer : MonoBehaviour
{
    #region public
    public UILabel artifactName;
    public UITexture artifactFrame;
    public UITexture artifactTexture;
    public UILabel artifactSalePrice;
    public System.Action onBuyFinished;
    #endregion

    #region private
    private ArtifactShopInfo _artifactShopInfo;
    private Color _artifactPriceColor;
    #endregion

    #region public
    public void SetData(ArtifactShopInfo artifactShopInfo)
    {
        _artifactShopInfo = artifactShopInfo;
        // Read before UpdateUI can set red, so OnUserDataUpdated has a colour to restore once gold
        // reaches the price.
        _artifactPriceColor = artifactSalePrice.color;
        // Every SetData adds a subscription and ClearData removes one, so the two calls must pair.
        AddEventHandler();
        UpdateUI();
    }

    public void ClearData()
    {
        RemoveEventHandler();
    }

    public void OnBuyBtnPressed()
    {
        if (_artifactShopInfo == null)
            return;
        if (PlayerData.inst.userData.currency.gold < _artifactShopInfo.price)
        {
            OperationTrace.TraceClickGetMoreButton(name);
            Utils.ShowIAPStore(null);
            return;
        }
        // -1 means no special price, so the confirm popup shows only the normal price row.
        ArtifactSalePayload.Instance.ShowArtifactBuyConfirm(_artifactShopInfo.internalId, _artifactShopInfo.price, -1, () =>
        {
            if (onBuyFinished != null)
                onBuyFinished();
        });
    }

    public void OnArtifactPressed()
    {
        if (_artifactShopInfo != null)
        {
            ArtifactSalePayload.Instance.ShowArtifactDetail(_artifactShopInfo.artifactId);
        }
    }
    #endregion

    #region private
    private void UpdateUI()
    {
        if (_artifactShopInfo == null)
            return;
        ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_artifactShopInfo.artifactId);
        if (artifactInfo != null)
        {
            artifactName.text = artifactInfo.Name;
            BuilderFactory.Instance.HandyBuild(artifactFrame, artifactInfo.TimeLimitedArtifactFramePath, null);
            BuilderFactory.Instance.HandyBuild(artifactTexture, artifactInfo.ImagePath, null);
        }

        artifactSalePrice.text = Utils.FormatThousands(_artifactShopInfo.price.ToString());
        // Only turns the price red here; going back to the stored colour happens in
        // OnUserDataUpdated.
        if (PlayerData.inst.userData.currency.gold < _artifactShopInfo.price)
        {
            artifactSalePrice.color = Color.red;
        }
    }

    private void OnUserDataUpdated(long uid)
    {
        if (_artifactShopInfo == null)
            return;
        // Updates for other users are ignored.
        if (uid == PlayerData.inst.uid)
        {
            if (PlayerData.inst.userData.currency.gold < _artifactShopInfo.price)
            {
                artifactSalePrice.color = Color.red;
            }
            else
            {
                artifactSalePrice.color = _artifactPriceColor;
            }
        }
    }

    private void AddEventHandler()
    {
        DBManager.inst.DB_User.onDataUpdate += OnUserDataUpdated;
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_User.onDataUpdate -= OnUserDataUpdated;
    }
    #endregion
}
