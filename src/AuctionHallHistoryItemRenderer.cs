using UnityEngine;

/// <summary>One line of the auction history: the text of its type filled with its parameters, and a divider below.</summary>
public class AuctionHallHistoryItemRenderer : MonoBehaviour
{
    public UILabel contentLabel;
    public GameObject dividingLine;

    public void SetData(AuctionHistoryItemInfo info, bool showDividingLine)
    {
        if (contentLabel != null)
            contentLabel.text = I2.Loc.ScriptLocalization.GetWithPara("auction_history_" + info.HistoryType.ToString().ToLowerInvariant(), info.HistoryParams, true);
        Utils.SetActive(dividingLine, showDividingLine);
    }
}
