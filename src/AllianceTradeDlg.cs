/*
 * Lists the open resource help requests of the player's alliance and lets the player post a new
 * one. Showing the dialog subscribes to the two trade push actions and to leaving the alliance,
 * then loads the requests. Hiding undoes each subscription, so OnShow and OnHide must stay paired.
 * Pushes, popup replies and outside calls all go through RefreshRequests, which fetches the member
 * info again. BuildRows then reads the trades from PlayerData's alliance, drops expired or
 * ownerless entries, and clones one item per request into the grid.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// The alliance's resource help board ("Alliance/AllianceTradeDlg"): one AllianceTradeRequestItem
/// per open request of a member (the alliance's "alliance_trade" rows), where others send the
/// resource and the requester may cancel; the player asks for a resource through
/// ResourceRequestPopup ("Alliance:askForTradeHelp").
/// </summary>
public class AllianceTradeDlg : Dialog
{
    private const string PUSH_REQUEST = "alliance_trade_help_request";
    private const string PUSH_CANCEL = "alliance_trade_help_cancel";

    public UIScrollView scrollView;
    public UIGrid grid;
    public AllianceTradeRequestItem itemTemplate;
    public UILabel emptyTip;

    private readonly List<AllianceTradeRequestItem> _items = new List<AllianceTradeRequestItem>();
    /// <summary>
    /// True while a member info request is outstanding. It is cleared in the reply even if the
    /// dialog was hidden meanwhile, so a later showing can load again.
    /// </summary>
    private bool _refreshing;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        if (itemTemplate != null)
        {
            itemTemplate.gameObject.SetActive(false);
        }
        MessageHub.inst.GetPortByAction(PUSH_REQUEST).AddEvent(OnTradePush);
        MessageHub.inst.GetPortByAction(PUSH_CANCEL).AddEvent(OnTradePush);
        AllianceManager.Instance.onLeave += OnLeaveAlliance;
        RefreshRequests();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        MessageHub.inst.GetPortByAction(PUSH_REQUEST).RemoveEvent(OnTradePush);
        MessageHub.inst.GetPortByAction(PUSH_CANCEL).RemoveEvent(OnTradePush);
        AllianceManager.Instance.onLeave -= OnLeaveAlliance;
        ClearItems();
    }

    private void OnTradePush(object payload)
    {
        RefreshRequests();
    }

    private void OnLeaveAlliance()
    {
        UIManager.inst.CloseDlg();
    }

    /// <summary>
    /// Loads the alliance's trades again ("Alliance:getAllianceMemberInfo") and rebuilds the rows.
    /// Rows whose time ran out ask for this every frame, so a load already on its way is not sent
    /// again.
    /// </summary>
    public void RefreshRequests()
    {
        if (_refreshing)
        {
            return;
        }
        long allianceId = PlayerData.inst.allianceId;
        // Without an alliance id nothing is fetched and the rows are rebuilt straight from local
        // data.
        if (allianceId <= 0)
        {
            BuildRows();
            return;
        }
        _refreshing = true;
        // BuildRows reads PlayerData's alliance, not the reply data, and runs whether or not the
        // request succeeded.
        MessageHub.inst.GetPortByAction("Alliance:getAllianceMemberInfo").SendRequest(Utils.Hash("alliance_id", allianceId), (ret, data) =>
        {
            _refreshing = false;
            if (this != null && IsShown)
            {
                BuildRows();
            }
        }, false);
    }

    /// <summary>
    /// One row per open request, the player's own first.
    /// </summary>
    private void BuildRows()
    {
        ClearItems();
        AllianceData alliance = PlayerData.inst.allianceData;
        List<Hashtable> rows = new List<Hashtable>();
        if (alliance != null)
        {
            rows.AddRange(alliance.trades.datas.Values);
        }
        long me = PlayerData.inst.uid;
        // Puts the player's own requests first and orders the rest, and any ties among the
        // player's own, by ascending uid. Example: with me = 7, uids 9, 7, 3 sort as 7, 3, 9.
        rows.Sort((a, b) =>
        {
            bool mineA = Utils.TryParseLong(a, "uid") == me;
            bool mineB = Utils.TryParseLong(b, "uid") == me;
            return mineA == mineB ? Utils.TryParseLong(a, "uid").CompareTo(Utils.TryParseLong(b, "uid")) : (mineA ? -1 : 1);
        });
        foreach (Hashtable row in rows)
        {
            long uid = Utils.TryParseLong(row, "uid");
            long endTime = Utils.TryParseLong(row, "end_time");
            // Seconds left by server time. Example: end_time 1000 at server time 1200 gives -200
            // and the request is skipped. An end_time of zero or missing keeps the row, because
            // only a positive end_time is checked. A uid of zero is always skipped.
            double left = endTime - NetServerTime.inst.ServerTimestamp;
            if (uid == 0 || (endTime > 0 && left <= 0))
            {
                continue;
            }
            // Either record may be absent locally; the row then gets an empty name and icons, zero
            // title and power, and a default coordinate.
            UserData user = DBManager.inst.DB_User.Get(uid);
            CityData city = DBManager.inst.DB_City.GetByUid(uid);
            GameObject go = NGUITools.AddChild(grid.gameObject, itemTemplate.gameObject);
            go.SetActive(true);
            AllianceTradeRequestItem item = go.GetComponent<AllianceTradeRequestItem>();
            item.SetDetails(
                Utils.TryParseLong(row, "job_id"),
                uid,
                user != null ? user.userName : string.Empty,
                user != null ? user.PortraitIconPath : string.Empty,
                user != null ? user.Icon : string.Empty,
                user != null ? user.LordTitle : 0,
                user != null ? (int)user.power : 0,
                ResourceOf(row["class"]),
                left,
                city != null ? city.cityLocation : new Coordinate(),
                Utils.TryParseLong(row, "received"),
                Utils.TryParseLong(row, "amount"));
            _items.Add(item);
        }
        if (emptyTip != null)
        {
            emptyTip.gameObject.SetActive(_items.Count == 0);
        }
        grid.Reposition();
        if (scrollView != null)
        {
            scrollView.ResetPosition();
        }
    }

    private static CityManager.ResourceTypes ResourceOf(object name)
    {
        // Any class other than wood, silver or ore, including a missing one, is shown as food.
        switch (name != null ? name.ToString() : string.Empty)
        {
            case "wood":
                return CityManager.ResourceTypes.WOOD;
            case "silver":
                return CityManager.ResourceTypes.SILVER;
            case "ore":
                return CityManager.ResourceTypes.ORE;
            default:
                return CityManager.ResourceTypes.FOOD;
        }
    }

    /// <summary>
    /// Asks the alliance for a resource ("food", "wood", "ore" or "silver").
    /// </summary>
    public void OnRequestResource(string resource)
    {
        // The popup's callback refreshes the board whatever the request's result.
        UIManager.inst.OpenPopup("ResourceRequestPopup", new ResourceRequestPopup.Parameter
        {
            scourceType = resource,
            RequestCallbackEvent = (ret, data) => RefreshRequests()
        });
    }

    public void OnRequestFoodPressed()
    {
        OnRequestResource("food");
    }

    public void OnRequestWoodPressed()
    {
        OnRequestResource("wood");
    }

    public void OnRequestOrePressed()
    {
        OnRequestResource("ore");
    }

    public void OnRequestSilverPressed()
    {
        OnRequestResource("silver");
    }

    private void ClearItems()
    {
        foreach (AllianceTradeRequestItem item in _items)
        {
            if (item != null)
            {
                // Detached before Destroy so the grid.Reposition in the same BuildRows call lays
                // out only the new items.
                item.transform.parent = null;
                Destroy(item.gameObject);
            }
        }
        _items.Clear();
    }
}
