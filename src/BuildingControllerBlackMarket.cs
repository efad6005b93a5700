/*
 * Runs the city trading-post building. Selecting it opens the city touch circle, and
 * AddActionButton fills that circle with buttons for the NPC store, the magic store, the public
 * auction and the black market, plus the trading hall when the exchange switch is on. InitBuilding
 * subscribes to building selection and to the once-per-second oscillator tick, and it starts an
 * asynchronous load of a scrolling info board under boardRoot. Dispose removes both subscriptions
 * and destroys the board. Each second tick rebuilds the overdue-goods marker from trading-hall
 * state.
 */
using UI;
using DB;
using UnityEngine;

using System.Collections.Generic;

using Ixnelix;
using Pathfinding.Serialization.JsonFx;

using I2.Loc;

public class BuildingControllerBlackMarket : BuildingControllerNew
{
    /// <summary>
    /// Resource path used twice: once to load the info board prefab and once to release that asset
    /// after it has been copied.
    /// </summary>
    private const string path = "Prefab/City/InfoBoard";
    public Transform boardRoot;

    /// <summary>
    /// Marker over the building for trading-hall goods that are past due. ShowBuildingTipInfo sets
    /// it on every second tick.
    /// </summary>
    [SerializeField]
    private GameObject _hasOverdueGoods;

    /// <summary>
    /// ShowBuildingTipInfo hides this on every second tick along with the overdue marker.
    /// </summary>
    [SerializeField]
    private GameObject _hasWorldAuctionGoods;

    /// <summary>
    /// Copy of the board prefab. It stays null until the async load callback runs, and Dispose sets
    /// it back to null so that a later InitBuilding loads it again.
    /// </summary>
    private GameObject infoBoard;

    private HubPort loadItem = MessageHub.inst.GetPortByAction("npcstore:loadGoods");

    /// <summary>
    /// Outside the editor this first sends a click analytics event, with key and value nested in
    /// d_c1 and serialized to JSON. It then opens the NPC store dialog whether or not tracking ran.
    /// </summary>
    public void OnBulidngClick()
    {
        if (!Application.isEditor)
        {
            BIClick click = new BIClick();
            click.key = "npcstore";
            click.value = "click";
            BIFormat format = new BIFormat();
            format.d_c1 = click;
            IxnelixBi.Instance.TraceEvent("clickbuilding", JsonWriter.Serialize(format));
        }
        UIManager.inst.OpenDlg("NpcStoreDialog", null);
    }

    void OpenMagicStoreDlg()
    {
        // The same ancient store dialog is reused; the "magic_shop" group in its parameter selects
        // what it shows.
        DungeonAncientStoreDialog.Parameter param = new DungeonAncientStoreDialog.Parameter() { group = "magic_shop" };
        UIManager.inst.OpenDlg("DragonKnight/DungeonAncientStoreDialog", param);
    }

    /// <summary>
    /// Buttons appear in the order they are added below, and the click sound plays each time the
    /// circle is built.
    /// </summary>
    public override void AddActionButton(ref List<CityCircleBtnPara> ccbp)
    {
        AudioManager.Instance.PlaySound("sfx_city_click_trading_post", false);

        // NPC store
        var para = new CityCircleBtnPara(
            AtlasType.Gui_2,
            "icon_market_place",
            "id_marketplace",
            new EventDelegate(OnBulidngClick),
            true);

        ccbp.Add(para);

        // magic store
        para = new CityCircleBtnPara(
                 AtlasType.Gui_2,
                 "icon_magic_store",
                 "id_magic_store",
                 new EventDelegate(OpenMagicStoreDlg),
                 true);
        ccbp.Add(para);

        // Auction
        para = new CityCircleBtnPara(
               AtlasType.Gui_2,
               "icon_auction_house",
               "id_auction",
               new EventDelegate(() =>
                {
                    AuctionHelper.Instance.ShowAuctionScene(AuctionHelper.AuctionType.PUBLIC_AUCTION);
                }),
               true);
        ccbp.Add(para);

        // Black market
        para = new CityCircleBtnPara(
              AtlasType.Gui_2,
              "icon_black_market",
              "id_black_market",
              new EventDelegate(() =>
              {
                  AuctionHelper.Instance.ShowAuctionScene(AuctionHelper.AuctionType.NON_PUBLIC_AUCTION);
              }),
              true);
        ccbp.Add(para);

        // Without the exchange switch the trading-hall button is left out entirely.
        if (PlayerData.inst.ExchangeSwitch)
        {
            // trading hall
            para = new CityCircleBtnPara
            (
                AtlasType.Gui_2,
                "icon_trading_hall",
                "id_exchange_hall",
                new EventDelegate(() =>
                {
                    // This is checked at click time, not when the circle is built. The button can
                    // therefore appear while the hall is closed, and then it shows a three-second
                    // toast instead.
                    if (TradingHallPayload.Instance.ShouldShowTradingHall)
                    {
                        TradingHallPayload.Instance.ShowFirstScene(0);
                    }
                    else
                    {
                        UIManager.inst.toast.Show(Utils.XLAT("toast_exchange_hall_not_open"), null, 3.0f);
                    }                    
                }),
                true
            );

            ccbp.Add(para);
        }       
       
        // The title is set after the buttons are collected, on the shared touch circle instance.
        CityTouchCircle.Instance.Title = Utils.XLAT("exchange_name");
    }

    public override void InitBuilding()
    {
        base.InitBuilding();
        onBuildingSelected += OnBuildingSelected;

        Oscillator.Instance.secondEvent += OnSecondEvent;

        // The board is loaded only if none exists yet, so a repeated InitBuilding does not stack
        // boards.
        if (null == this.infoBoard)
        {
            AssetManager.Instance.LoadAsync(path, (Object obj, bool ret) =>
            {
                // The callback runs later. It copies the prefab under boardRoot, starts its
                // scrolling title, and then releases the loaded prefab asset.
                this.infoBoard = Utils.DuplicateGOB(obj as GameObject, boardRoot);
                InfoBoard informationBoard = this.infoBoard.GetComponent<InfoBoard>();
                informationBoard.Init("trading_post_scrolling_title");
                AssetManager.Instance.UnLoadAsset(path);
            }, null);
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        onBuildingSelected -= OnBuildingSelected;
        // The oscillator can already be gone during teardown, so the handler is removed only while
        // it is available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecondEvent;
        }

        if (null != this.infoBoard)
        {
            Destroy(this.infoBoard);
            this.infoBoard = null;
        }
    }

    public void OnTradingHallClicked()
    {
        // This opens the trading hall at scene 1, while the circle button opens scene 0. It does
        // not check ShouldShowTradingHall.
        TradingHallPayload.Instance.ShowFirstScene(1);
    }          

    public void OnWorldAuctionClicked()
    {
         AuctionHelper.Instance.ShowAuctionScene(AuctionHelper.AuctionType.WORLD_AUCTION);
    }


    private void OnSecondEvent(int time)
    {
        ShowBuildingTipInfo();
    }

    /// <summary>
    /// Both markers are hidden first, so a state that has ended clears on the next tick. The
    /// overdue marker returns only when the exchange switch is on, the hall should show, and
    /// GoodOverdueCount is above zero. For example, a count of 2 with both flags true shows it, and
    /// a count of 0 leaves it hidden.
    /// </summary>
    private void ShowBuildingTipInfo()
    {
        NGUITools.SetActive(_hasOverdueGoods, false);
        NGUITools.SetActive(_hasWorldAuctionGoods, false);

        if (PlayerData.inst.ExchangeSwitch && TradingHallPayload.Instance.ShouldShowTradingHall)
        {
            if (TradingHallPayload.Instance.GoodOverdueCount > 0)
            {
                NGUITools.SetActive(_hasOverdueGoods, true);
            }
        }
    }

    private void OnBuildingSelected()
    {
        CitadelSystem.inst.OpenTouchCircle();
    }
}
