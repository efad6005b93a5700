/*
 * Fills one row of the callback feedback list from a user feedback record. SetData stores the
 * record, and UpdateUI loads the custom portrait, applies the lord title to it, and writes the
 * name, a localized donated-points line and the total value.
 */
using UI;
using UnityEngine;

public class GloryCallbackActivityFeedbackItemRenderer : MonoBehaviour
{
    public UITexture playerIcon;
    public UILabel palyerName;
    public UILabel currentValue;
    public UILabel totalValue;

    private GloryCallbackActivityPayload.GloryCallbackUserFeedbackData _data;

    public void SetData(GloryCallbackActivityPayload.GloryCallbackUserFeedbackData data)
    {
        _data = data;
        UpdateUI();
    }

    private void UpdateUI()
    {
        CustomIconLoader.Instance.requestCustomIcon(playerIcon, _data.PortraitPath, _data.Icon);
        LordTitlePayload.Instance.ApplyUserAvator(playerIcon, _data.LordTitle);
        palyerName.text = _data.FullName;
        currentValue.text = Utils.XLAT("event_return_who_donated_points_status", 0, _data.FullName, 1, _data.ActiveValue);
        totalValue.text = _data.ActiveTotalValue.ToString();
    }

    public void Dispose()
    { }
}
