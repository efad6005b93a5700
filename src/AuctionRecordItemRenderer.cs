/*
 * Shows one auction record row. SetData stores the record and draws the item count, winning price,
 * winner and time since the win, then either an artifact image or a normal item icon. Clicking
 * opens a detail popup with that same stored record. UpdateUI does nothing until SetData has
 * supplied a non-null record.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class AuctionRecordItemRenderer : MonoBehaviour
{
    public ItemIconRenderer itemRenderer;
    public UILabel itemCount;
    public UILabel itemWinTime;
    public UILabel itemWinPrice;
    public UILabel winnerName;
    public UITexture itemArtifactTexture;
    public UITexture itemArtifactFrame;
        
    private AuctionRecordItemInfo _itemInfo;
    public void SetData(AuctionRecordItemInfo itemInfo) 
    {
        _itemInfo = itemInfo;
        UpdateUI();
    }

    public void OnRecordItemClicked()
    {
        UIManager.inst.OpenPopup("Auction/AuctionHallRecordInfoPopup", new AuctionHallRecordInfoPopup.Parameter
        {
            auctionRecordItemInfo = _itemInfo
        });
    }

    private void UpdateUI()
    {
        if (_itemInfo == null)
            return;
        
        itemCount.text = "x" + _itemInfo.itemCount;
        itemWinPrice.text = _itemInfo.itemWinPrice.ToString();
        winnerName.text = Utils.XLAT("exchange_history_winner") + _itemInfo.winerName;
        
        // The elapsed time is split into days, hours and minutes, so it is treated as seconds. For
        // example, 93780 gives day 1 (26 whole hours / 24), hour 2 (26 % 24) and min 3 (180 s /
        // 60).
        long time = NetServerTime.inst.ServerTimestamp - _itemInfo.itemWinTime;
        long day = time / 3600 / 24;
        long hour = time / 3600 % 24;
        long min = time % 3600 / 60;
        Dictionary<string, string> termsKv = new Dictionary<string, string>();
        // Days and hours become empty strings when zero. Minutes are filled whenever they are
        // non-negative, so a win under a minute ago still shows 0 minutes.
        termsKv.Add("d", day > 0 ? day.ToString() + Utils.XLAT("chat_time_day") : string.Empty);
        termsKv.Add("h", hour > 0 ? hour.ToString() + Utils.XLAT("chat_time_hour") : string.Empty);
        termsKv.Add("m", min >= 0 ? min.ToString() + Utils.XLAT("chat_time_min") : string.Empty);
        itemWinTime.text = I2.Loc.ScriptLocalization.GetWithPara("chat_time_display", termsKv, true);

        if (_itemInfo.IsArtifact)
        {
           BuilderFactory.Instance.HandyBuild(itemArtifactFrame, "Texture/Equipment/frame_equipment_5");
           // Artifacts swap the item icon's equipment frame for the dedicated artifact frame. If
           // the artifact id is not in DB_Artifact, the frame shows with no artifact image.
           NGUITools.SetActive(itemRenderer.equipmentItemFrame.gameObject, false);
           NGUITools.SetActive(itemArtifactFrame.gameObject, true);
           ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_itemInfo.itemArtifactId);
           if (artifactInfo != null)
           {
               BuilderFactory.Instance.HandyBuild(itemArtifactTexture, artifactInfo.ImagePath);
           }
        }
        else
        {
            itemRenderer.ItemId = _itemInfo.itemId;
        }
    }
}
