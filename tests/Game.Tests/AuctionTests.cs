using System;
using UI;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    /// <summary>
    /// The auction hall opened from the trading post's circle,
    /// bidding on a public lot (the gold taken, a new bid over one's own sending the old gold back to
    /// be taken), today's results, against the server stand-in's auction actions.
    /// </summary>
    [Collection("Game")]
    public class AuctionTests : IDisposable
    {
        private readonly GameFixture game;

        public AuctionTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        public void Dispose()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            game.Frames(2);
        }

        private int Count(string action) => game.Received(action).Count;

        [Fact]
        public void AuctionHallBidsOnALotAndGivesOutbidGoldBack()
        {
            int loads = Count("auction:getAuction");
            // The trading post's auction circle button.
            TapAndPress("trading_post", "id_auction");
            AuctionHallDlg hall = UIManager.inst.GetDlg<AuctionHallDlg>(AuctionHelper.AUCTION_HALL_DLG);
            Assert.NotNull(hall);
            Assert.Equal("1", game.Sent("auction:getAuction", loads)["type"].ToString());
            Assert.True(game.Until(() => hall.Data != null));
            Assert.Equal(2, hall.Data.AuctionItemInfoList.Count);
            long price = hall.SelectedItem.itemCurrentPrice + hall.SelectedItem.itemMinAddAmount;
            long gold = PlayerData.inst.userData.currency.gold;

            // Bid twice on the first lot: the second bid beats the first, whose gold waits to be taken back.
            for (int i = 0; i < 2; i++)
            {
                int bids = Count("auction:bid");
                AuctionData before = hall.Data;
                hall.OnBidBtnPressed();
                Assert.True(game.Until(() => Count("auction:bid") > bids && hall.Data != before));
            }
            long second = price + hall.SelectedItem.itemMinAddAmount;
            Assert.Equal(second, hall.SelectedItem.itemCurrentPrice);
            Assert.True(hall.SelectedItem.isYourBiddingPrice);
            Assert.Equal(price, hall.Data.ReturnGoldAmount);
            Assert.Equal(gold - price - second, PlayerData.inst.userData.currency.gold);

            hall.OnReturnGoldBtnPressed();
            Assert.True(game.Until(() => hall.Data.ReturnGoldAmount == 0 && PlayerData.inst.userData.currency.gold == gold - second));
            Assert.Equal("0", hall.returnGold.text);

            // Today's results open in the record popup.
            hall.OnRecordBtnPressed();
            Assert.True(game.Until(() => UnityEngine.Object.FindObjectOfType<AuctionHallRecordPopup>() != null));
            AuctionRecordItemRenderer row = Assert.Single(UnityEngine.Object.FindObjectOfType<AuctionHallRecordPopup>().table.GetComponentsInChildren<AuctionRecordItemRenderer>());
            Assert.Equal("x10", row.itemCount.text);
        }
    }
}
