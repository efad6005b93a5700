using UI;

/// <summary>
/// Auction house helper: the kinds of auction and of auctioned item, whether the world auction is
/// open, and opening the auction hall.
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

    /// <summary>
    /// Opens the auction hall of that type; the world auction only while it is open.
    /// </summary>
    public void ShowAuctionScene(AuctionType type)
    {
        if (type == AuctionType.WORLD_AUCTION && !IsWorldAuctionOpen)
            return;
        UIManager.inst.OpenDlg(AUCTION_HALL_DLG, new AuctionHallDlg.Parameter { auctionType = type }, true, true, true);
    }

    public void Dispose()
    {
        IsWorldAuctionOpen = false;
    }
}
