/*
 * Shows one resource row: the icon and localized name come from the resource type key, and the
 * amount gets thousands separators inside an NGUI colour tag.
 */
using UnityEngine;

public class KingdomTreasuryItemRenderer : MonoBehaviour {
    public UISprite resSprite;
    public UILabel resName;
    public UILabel resAmount;
    private string _resType;
    private long _resAmount;

    public void SetData(string resType, long resAmount) {
        _resType = resType;
        _resAmount = resAmount;
        UpdateUI();
    }

    private void UpdateUI() {
        // A null or empty type leaves the row unchanged, and resName is optional.
        if (!string.IsNullOrEmpty(_resType)) {
            resSprite.spriteName = _resType + "_icon";
            if (resName != null) {
                resName.text = Utils.XLAT(_resType + "_name");
            }
            resAmount.text = "[3FC526]" + Utils.FormatThousands(_resAmount.ToString()) + "[-]";
        }
    }
}
