using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    /// <summary>
    /// The destiny seal card event opened from the event calendar: its
    /// selection view (picking the nine rewards), its card view (the plays of the cards), its step view
    /// (the board walked and the record of reached rewards) and its end popup (the board started over),
    /// against the server stand-in's fateSeal actions.
    /// </summary>
    [Collection("Game")]
    public class FateSealTests : IDisposable
    {
        private const long Group = 9400;
        private const long SealCard = 20130;

        private readonly GameFixture game;

        public FateSealTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        /// <summary>The seal's dialog closes (the test itself takes the board back to picking).</summary>
        public void Dispose()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            game.Frames(2);
        }

        private int Count(string action)
        {
            return game.Received(action).Count;
        }

        private static void Click(Component button)
        {
            UIEventListener.Get(button.gameObject).onClick(button.gameObject);
        }

        /// <summary>The event (group 9400) runs since the login; the calendar's bar of the event opens the
        /// seal's dialog after loading the board.</summary>
        private DestinySealMainDialog OpenFromCalendar()
        {
            Assert.Equal(Group, ActivityManager.Intance.DestinySealData.GroupID);

            HudEntry<AnniversaryCalendarHUD>().OnViewCalendarBtnClicked();
            ActivityCalendarDlg calendar = UIManager.inst.GetDlg<ActivityCalendarDlg>("Anniversary/ActivityCalendarDlg");
            Assert.NotNull(calendar);
            ActivityCalendarItemRender bar = calendar.grid.GetComponentsInChildren<ActivityCalendarItemRender>()
                .Single(b => b.activityName.text.StartsWith("event_destiny_seal_name"));
            int infos = Count("fateSeal:getMyInfo");
            bar.OnItemClicked();
            Assert.True(game.Until(() => Count("fateSeal:getMyInfo") >= infos + 2));
            game.Frames(5);
            DestinySealMainDialog seal = UIManager.inst.GetDlg<DestinySealMainDialog>("Activity/DestinySealMainDialog");
            Assert.NotNull(seal);
            Assert.True(game.Until(() => seal.stepView.gameObject.activeSelf));
            return seal;
        }

        [Fact]
        public void DestinySealSavesNineRewardsPickedByRankAndPlaysWalkTheBoardToItsEndWhereItStartsOver()
        {
            DestinySealMainDialog seal = OpenFromCalendar();
            DestinySealRewardSelectView select = seal.selectView;
            Assert.True(select.gameObject.activeSelf);
            Assert.False(seal.magicView.gameObject.activeSelf);
            Assert.Equal(DB.DBManager.inst.DB_Item.GetQuantity(SealCard).ToString(), seal.labelEnergy.text);
            Assert.Equal("tavern_destiny_rewards_placed_description", seal.stepView.labelTip.text);

            // The get-more button: the day's 26 activity points reach the daily claim's 20, whose seal card
            // comes once a day; no gold was bought, so no recharge claim is open.
            long energy = DB.DBManager.inst.DB_Item.GetQuantity(SealCard);
            Click(seal.buttonMoreEnergy);
            DestinySealGetMorePopup more = UnityEngine.Object.FindObjectsOfType<DestinySealGetMorePopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.Equal("20/20", more.labelDailyProgress.text);
            Assert.False(more.buttonRechargeClaim.isEnabled);
            Assert.True(more.buttonDailyClaim.isEnabled);
            int claims = Count("fateSeal:claim");
            more.OnDailyClaimClick();
            Assert.Equal(1, (long)game.Sent("fateSeal:claim", claims)["type"]);
            Assert.Equal(energy + 1, DB.DBManager.inst.DB_Item.GetQuantity(SealCard));
            Assert.Equal((energy + 1).ToString(), seal.labelEnergy.text);
            Assert.False(more.buttonDailyClaim.isEnabled);
            more.OnCloseClick();

            // The view starts at the third rank (five of its five rewards to pick); a full rank moves on
            // to the next rank still short, down to the first.
            List<long> picked = new List<long>();
            foreach (int rank in new[] { 3, 2, 1 })
            {
                DestinySealRewardSelectItem[] items = select.gridItem.GetComponentsInChildren<DestinySealRewardSelectItem>();
                Assert.All(items, i => Assert.Equal(rank, i.info.Rank));
                foreach (DestinySealRewardSelectItem item in items)
                {
                    picked.Add(item.info.internalId);
                    item.OnItemClick();
                }
            }
            Assert.Equal(new long[] { 9405, 9406, 9407, 9408, 9409, 9402, 9403, 9404, 9401 }, picked.Take(5).OrderBy(id => id).Concat(picked.Skip(5).Take(3).OrderBy(id => id)).Concat(picked.Skip(8)));
            Assert.True(DestinySealManager.Instance.HasSelectedCountEnough());

            // Confirming saves the nine picks: the board turns to the cards.
            int saves = Count("fateSeal:saveLottery");
            Click(select.buttonConfirm);
            UnityEngine.Object.FindObjectsOfType<MessageBoxWith2Buttons>().Last(p => p.gameObject.activeInHierarchy).OnYesPressed();
            JsonObject args = game.Sent("fateSeal:saveLottery", saves);
            Assert.Equal(picked.OrderBy(id => id), ((JsonArray)args["selected"]).Select(n => (long)n).OrderBy(id => id));
            Assert.Equal(DestinySealManager.State.Magic, DestinySealManager.Instance.GetCurrentState());
            // The board turns to the cards once its steps' slide there and back has ended.
            Assert.True(game.Until(() => seal.magicView.gameObject.activeSelf && !select.gameObject.activeSelf
                && seal.stepView.GetComponentsInChildren<TweenPosition>().All(t => !t.enabled)));
            DestinySealMagicView cards = seal.magicView;
            Assert.Equal("1", cards.labelPlay.text);

            // The card pool of the first step holds three cards.
            Click(cards.buttonCard);
            DestinySealCardPopup pool = UnityEngine.Object.FindObjectsOfType<DestinySealCardPopup>().Last(p => p.gameObject.activeInHierarchy);
            Assert.Equal(3, pool.grid.GetComponentsInChildren<UITexture>().Count(t => t.gameObject.activeSelf && t != pool.cardTemplate));
            pool.OnCloseButtonPressed();

            // One play (the card animation switched off by its check box) costs a seal card; no cards match,
            // so the piece moves one step and reaches the pick of the highest weight: a 1-minute speed-up.
            long speedups = DB.DBManager.inst.DB_Item.GetQuantity(20001);
            long sealCards = DB.DBManager.inst.DB_Item.GetQuantity(SealCard);
            Click(cards.buttonAnim);
            Assert.True(cards.spriteCheck.gameObject.activeSelf);
            int plays = Count("fateSeal:open");
            Click(cards.buttonPlay);
            game.Sent("fateSeal:open", plays);
            Assert.Equal(sealCards - 1, DB.DBManager.inst.DB_Item.GetQuantity(SealCard));
            Assert.Equal(speedups + 1, DB.DBManager.inst.DB_Item.GetQuantity(20001));
            Assert.Equal(new long[] { 9405 }, DestinySealManager.Instance.Data.RewardStepList);
            Assert.Equal((sealCards - 1).ToString(), seal.labelEnergy.text);
            Assert.True(game.Until(() => cards.buttonPlay.isEnabled));
            Assert.Equal("tavern_destiny_seal_steps_description" + "tavern_destiny_seal_steps_1_description", cards.labelPlayTips.text);

            // The step view shows the reward on the first step once the piece has landed; the record lists
            // the nine picks, the reached one with its step.
            DestinySealStepRewardItem first = seal.stepView.stepTransList[1].GetComponentInChildren<DestinySealStepRewardItem>();
            Assert.True(game.Until(() => first.labelCount.text == "×1"));
            Click(seal.stepView.buttonRewardRecord);
            DestinySealRewardStepPopup record = UnityEngine.Object.FindObjectsOfType<DestinySealRewardStepPopup>().Last(p => p.gameObject.activeInHierarchy);
            DestinySealStepItem[] rows = record.gridRewards.GetComponentsInChildren<DestinySealStepItem>();
            Assert.Equal(9, rows.Length);
            Assert.Single(rows, r => r.labelStep.gameObject.activeSelf);
            record.OnCloseClick();

            // Four more plays (one, two, three and three seal cards, as the steps reached price them)
            // match two, three, one and two cards: the piece reaches the board's end with all nine
            // rewards, and the end popup shows. Three matching cards offer to announce the luck, which
            // the kingdom's chat then tells.
            Chat.ChatManager chat = GameEngine.Instance.ChatManager;
            foreach (long cost in new long[] { 1, 2, 3, 3 })
            {
                long before = DB.DBManager.inst.DB_Item.GetQuantity(SealCard);
                plays = Count("fateSeal:open");
                Click(cards.buttonPlay);
                game.Sent("fateSeal:open", plays);
                Assert.Equal(before - cost, DB.DBManager.inst.DB_Item.GetQuantity(SealCard));
                Assert.True(game.Until(() => cards.buttonPlay.isEnabled));
                DestinySealAnnouncePopup announce = UnityEngine.Object.FindObjectsOfType<DestinySealAnnouncePopup>().LastOrDefault(p => p.gameObject.activeInHierarchy);
                Assert.Equal(cost == 2, announce != null);
                if (announce != null)
                {
                    int broadcasts = Count("fateSeal:sendBroadcast");
                    announce.OnAnnounceClick();
                    game.Sent("fateSeal:sendBroadcast", broadcasts);
                    Assert.False(announce.gameObject.activeInHierarchy);
                    Assert.Contains(chat.GetChatChannel(chat.kingdomChannelId).Messages, m => m.localizationKey == "chat_destiny_seal_announce_description"
                        && m.localizationParam["0"].ToString() == PlayerData.inst.userData.userName);
                }
            }
            Assert.Equal(9, DestinySealManager.Instance.Data.RewardStepList.Count);
            DestinySealEndPopup end = UnityEngine.Object.FindObjectsOfType<DestinySealEndPopup>().Last(p => p.gameObject.activeInHierarchy);

            // Its adjust button starts the board over from the picking.
            int resets = Count("fateSeal:reset");
            end.OnAdjustClick();
            Assert.Equal(1, (long)game.Sent("fateSeal:reset", resets)["type"]);
            Assert.Equal(DestinySealManager.State.Selection, DestinySealManager.Instance.GetCurrentState());
            Assert.True(game.Until(() => seal.selectView.gameObject.activeSelf && !seal.magicView.gameObject.activeSelf));
            Assert.Empty((JsonObject)game.Server.Handlers.State.Section("fate_seal")["item_step"]);
        }
    }
}
