using System.Collections;
using System.Collections.Generic;
using DB;
using UI;

/// <summary>
/// Auction house helper: the kinds of auction and of auctioned item, whether the world auction is
/// open, and opening an auction with its current lots loaded from the server.
/// </summary>
public class AuctionHelper
{
    /// <summary>Kinds of auction; the server takes the number as "type".</summary>
    public enum AuctionType
    {
        PUBLIC_AUCTION = 1,
        NON_PUBLIC_AUCTION = 2,
        WORLD_AUCTION = 3,
    }

    /// <summary>What an auctioned lot is, which decides how its icon and tip show.</summary>
    public enum AuctionItemType
    {
        PROPS,
        EQUIPMENT,
        EQUIPMENT_SCROLL,
        DK_EQUIPMENT,
        DK_EQUIPMENT_SCROLL,
        ARTIFACT,
    }

    /// <summary>Kinds of auction history line, as the server numbers them.</summary>
    public enum AuctionHistoryType
    {
        BID = 1,
        OUTBID = 2,
        WON = 3,
        GOLD_RETURNED = 4,
    }

    /// <summary>Prefab of the auction hall screen.</summary>
    public const string AUCTION_HALL_DLG = "Auction/AuctionHallDlg";

    private static AuctionHelper _instance;

    public static AuctionHelper Instance
    {
        get
        {
            if (_instance == null)
                _instance = new AuctionHelper();
            return _instance;
        }
    }

    /// <summary>Set from the login data ("is_world_auction_open").</summary>
    public bool IsWorldAuctionOpen;

    /// <summary>The lots of the auction last opened.</summary>
    public AuctionData CurrentAuction { get; private set; }

    public AuctionItemType GetAuctionItemType(long itemId)
    {
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (info == null)
            return AuctionItemType.PROPS;
        switch (info.Type)
        {
            case ItemBag.ItemType.equipment:
                return AuctionItemType.EQUIPMENT;
            case ItemBag.ItemType.equipment_scroll:
            case ItemBag.ItemType.equipment_scroll_chip:
                return AuctionItemType.EQUIPMENT_SCROLL;
            case ItemBag.ItemType.dk_equipment:
                return AuctionItemType.DK_EQUIPMENT;
            case ItemBag.ItemType.dk_equipment_scroll:
            case ItemBag.ItemType.dk_equipment_scroll_chip:
                return AuctionItemType.DK_EQUIPMENT_SCROLL;
            default:
                return AuctionItemType.PROPS;
        }
    }

    /// <summary>Loads the auction's lots and opens the auction hall on them; the world auction only while open.</summary>
    public void ShowAuctionScene(AuctionType type)
    {
        if (type == AuctionType.WORLD_AUCTION && !IsWorldAuctionOpen)
        {
            UIManager.inst.toast.Show(Utils.XLAT("id_coming_soon"));
            return;
        }
        MessageHub.inst.GetPortByAction(PortType.AUCTION_GET_ITEM_DATA).SendRequest(
            Utils.Hash("uid", PlayerData.inst.uid, "type", (int)type), (ret, data) =>
            {
                if (!ret)
                    return;
                CurrentAuction = Decode(type, data as Hashtable);
                UIManager.inst.OpenDlg(AUCTION_HALL_DLG, null, true, true, true);
            }, true);
    }

    static AuctionData Decode(AuctionType type, Hashtable data)
    {
        List<AuctionItemInfo> items = new List<AuctionItemInfo>();
        long returnGold = 0;
        if (data != null)
        {
            DatabaseTools.UpdateData(data, "return_gold", ref returnGold);
            ArrayList list = data["items"] as ArrayList;
            if (list != null)
            {
                foreach (object entry in list)
                {
                    Hashtable row = entry as Hashtable;
                    if (row == null)
                        continue;
                    AuctionItemInfo item = new AuctionItemInfo();
                    item.auctionType = type;
                    DatabaseTools.UpdateData(row, "index", ref item.itemIndex);
                    DatabaseTools.UpdateData(row, "item_id", ref item.itemId);
                    DatabaseTools.UpdateData(row, "count", ref item.itemCount);
                    DatabaseTools.UpdateData(row, "remained_time", ref item.itemRemainedTime);
                    DatabaseTools.UpdateData(row, "server_type", ref item.itemServerType);
                    DatabaseTools.UpdateData(row, "current_price", ref item.itemCurrentPrice);
                    DatabaseTools.UpdateData(row, "fee_price", ref item.itemFeePrice);
                    DatabaseTools.UpdateData(row, "your_bid_price", ref item.itemYourBidPrice);
                    DatabaseTools.UpdateData(row, "min_add_amount", ref item.itemMinAddAmount);
                    DatabaseTools.UpdateData(row, "artifact_id", ref item.itemArtifactId);
                    item.isYourBiddingPrice = item.itemYourBidPrice > 0 && item.itemYourBidPrice >= item.itemCurrentPrice;
                    items.Add(item);
                }
            }
        }
        return new AuctionData(type, returnGold, items);
    }

    public void Dispose()
    {
        CurrentAuction = null;
        IsWorldAuctionOpen = false;
    }
}
