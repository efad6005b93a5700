using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UI;
using UnityEngine;
using Xunit;
using static Game.Tests.Scene;

namespace Game.Tests
{
    /// <summary>
    /// The dragon jobs left from HeroDragonTests, started where the program starts them:
    /// the dragon phantom (using a phantom item; buying one ends unpaid) and the altar summon (the
    /// reward won is one of those chosen).
    /// </summary>
    [Collection("Game")]
    public class LairPhantomAltarSummonTests : IDisposable
    {
        private readonly GameFixture game;

        private readonly List<string> errors = new List<string>();

        public LairPhantomAltarSummonTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
            Application.logMessageReceived += OnLog;
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Exception || type == LogType.Error)
            {
                errors.Add(condition + "\n" + stackTrace);
            }
        }

        /// <summary>No error or exception was logged (a callback that threw inside the frame loop).</summary>
        private void NoErrors() => Assert.True(errors.Count == 0, string.Join("\n----\n", errors));

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            BuildingController.UnselectBuilding();
            game.Frames(2);
        }

        private int Count(string action) => game.Received(action).Count;

        /// <summary>game.Sent, telling the errors logged meanwhile when the request does not come.</summary>
        private JsonObject Sent(string action, int before)
        {
            if (!game.Until(() => Count(action) > before))
            {
                NoErrors();
            }
            return game.Sent(action, before);
        }

        private static T Dlg<T>(string path) where T : Dialog => UIManager.inst.GetDlg<T>(path);

        private static T Top<T>() where T : Popup => UnityEngine.Object.FindObjectsOfType<T>().LastOrDefault(p => p.gameObject.activeInHierarchy);

        /// <summary>A field of a screen's serialized panel.</summary>
        private static T PanelPart<T>(object screen, string name) => Field<T>(Field<object>(screen, "panel"), name);

        private static long ItemCount(long itemId) => ItemBag.Instance.GetItemCount(itemId);

        [Fact]
        public void DragonPhantomIsUsedAndItsPurchaseEndsUnpaid()
        {
            // The lair's circle button; the phantom's summon button opens the list.
            HeroDragonTests.Hatch(game);
            HeroDragonTests.LairButton("dragonPhantom");
            DragonPhantomMainDlg main = Dlg<DragonPhantomMainDlg>("Dragon/DragonPhantomMainDlg");
            Assert.True(PanelPart<GameObject>(main, "GoNoPhantomControl").activeSelf);
            UICamera.Click(PanelPart<UIButton>(main, "ButtonSummon").gameObject);
            DragonPhantomListDlg list = Dlg<DragonPhantomListDlg>("Dragon/DragonPhantomListDlg");
            DragonPhantomItem[] rows = list.GetComponentsInChildren<DragonPhantomItem>();
            DragonPhantomItem owned = rows.Single(r => r.LabelName.text == ConfigManager.inst.DB_Items.GetItem(20095).LocName);
            DragonPhantomItem missing = rows.Single(r => r.LabelName.text == ConfigManager.inst.DB_Items.GetItem(20096).LocName);
            Assert.True(owned.ButtonUse.gameObject.activeSelf);
            Assert.True(missing.ButtonBuy.gameObject.activeSelf);

            // Buying the seven-day phantom goes to the payment, which answers unpaid: nothing is given.
            UICamera.Click(missing.ButtonBuy.gameObject);
            DragonPhantomUsePopup buy = Top<DragonPhantomUsePopup>();
            Assert.NotNull(buy);
            NoErrors();
            UICamera.Click(PanelPart<UIButton>(buy, "ButtonBuy").gameObject);
            game.Frames(90);
            Assert.Null(Top<DragonPhantomUsePopup>());
            Assert.Equal(0, ItemCount(20096));

            // The owned one-day phantom is used: the dragon's phantom job runs a day.
            int before = Count("Item:useConsumableItem");
            UICamera.Click(owned.ButtonUse.gameObject);
            JsonObject args = Sent("Item:useConsumableItem", before);
            Assert.Equal(20095, (long)args["item_id"]);
            Assert.True(game.Until(() => DragonPhantomUtils.GetPhantomLeftTime() > 0));
            Assert.InRange(DragonPhantomUtils.GetPhantomLeftTime(), 86000, 86400);
            Assert.Equal(0, ItemCount(20095));
            Assert.True(UIManager.inst.IsTheCurrentDialog("Dragon/DragonPhantomMainDlg"));
            Assert.True(PanelPart<GameObject>(main, "GoPhantomControl").activeSelf);
            NoErrors();
        }

        [Fact]
        public void AltarSummonGivesOneOfTheChosenRewards()
        {
            long items = ItemCount(20097), wood = ItemCount(20012), ore = ItemCount(20013);

            // Using the summon item from the bag (the HUD's bag button) opens the altar; the altar building's circle has no summon.
            HeroDragonTests.UseFromBag(20097);
            AltarSummonDlg dlg = Dlg<AltarSummonDlg>("AltarSummon/AltarSummonDialog");
            dlg.OnItemClick();
            AltarSummonChoosePopup choose = Top<AltarSummonChoosePopup>();
            List<AltarSummonChooseItemComponent> rewards = Field<List<AltarSummonChooseItemComponent>>(choose, "items");
            Assert.Equal(3, rewards.Count);
            rewards[0].OnItemChecked();
            rewards[1].OnItemChecked();
            // Two is the item's number: a third cannot be chosen.
            rewards[2].OnItemChecked();
            Assert.False(rewards[2].Selected);
            choose.OnConfirmClicked();

            int before = Count("Item:useConsumableItem");
            dlg.OnSummonButtonClicked();
            JsonObject args = Sent("Item:useConsumableItem", before);
            Assert.Equal(20097, (long)args["item_id"]);
            Assert.Equal(new long[] { 57001, 57002 }, args["rewards"].AsArray().Select(id => (long)id));
            Assert.True(game.Until(() => ItemCount(20097) == items - 1));
            Assert.Equal(2, ItemCount(20012) - wood + ItemCount(20013) - ore);
            // The orbit spins two seconds, then the reward is shown.
            Assert.True(game.Until(() => Field<GameObject>(dlg, "_resultContainer").activeSelf));
            NoErrors();
        }
    }
}
