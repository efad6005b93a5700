using System.Linq;
using System.Text.Json.Nodes;
using DB;
using GameServerStandIn;
using UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Lord: jobs 37 (equipment: forge and collect, dismantle, enhance) and 38 (gems: refine, destroy a set gem) of jobs.md.
    /// Each test brings its own gear and gems (in the server's state and the client's tables) and
    /// takes what is left of them away again, so the seeded sword and gem stay as they were.
    /// </summary>
    [Collection("Game")]
    public class LordTests3
    {
        private readonly GameFixture game;

        public LordTests3(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        private GameState State => game.Server.Handlers.State;

        private static long Num(JsonNode node) => node == null ? 0 : long.Parse(node.ToString());

        /// <summary>A row the player owns from now on, on both sides, as a reply would bring it.</summary>
        private void Seed(string table, JsonObject row)
        {
            State.Table(table).Add(row);
            DBManager.inst.UpdateDatas(Utils.Json2Object(new JsonObject { [table] = new JsonArray(row.DeepClone()) }.ToJsonString(), true), System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }

        /// <summary>Takes a seeded row away again on both sides (when still there).</summary>
        private void Unseed(string table, string key, long id)
        {
            JsonObject row = State.Table(table).OfType<JsonObject>().FirstOrDefault(r => Num(r[key]) == id);
            if (row != null)
            {
                State.Table(table).Remove(row);
            }
            var del = new JsonObject { [table] = new JsonArray(row?.DeepClone() ?? new JsonObject { [key] = id, ["uid"] = PlayerData.inst.uid }) };
            DBManager.inst.RemoveDatas(Utils.Json2Object(del.ToJsonString(), true), long.MaxValue / 2);
        }

        private static JsonObject Gear(long itemId, long enhanced, params long[] gems) => new JsonObject
        {
            ["uid"] = 1001, ["item_id"] = itemId, ["equipment_id"] = 130001, ["enhanced"] = enhanced, ["equipped"] = false,
            ["gems"] = new JsonArray(gems.Select(g => (JsonNode)g).ToArray()),
        };

        private void CloseAll()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            game.Frames(2);
        }

        /// <summary>Sets the lord's steel on both sides.</summary>
        private void SetSteel(long steel)
        {
            JsonObject me = State.Table("user_info").OfType<JsonObject>().First(u => Num(u["uid"]) == 1001);
            me["steel"] = steel;
            DBManager.inst.UpdateDatas(Utils.Json2Object(new JsonObject { ["user_info"] = new JsonArray(me.DeepClone()) }.ToJsonString(), true), System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }

        [Fact]
        public void ForgingAScrollMakesItsGearToCollectWhenTheJobEnds()
        {
            long steel = PlayerData.inst.userData.currency.steel;
            long bagMax = DBManager.inst.GetInventory(BagType.Hero).GetMyItemList().Select(i => i.itemId).DefaultIfEmpty(0).Max();
            Seed("user_consumable", new JsonObject { ["uid"] = 1001, ["item_id"] = 47201, ["quantity"] = 1 });
            SetSteel(steel + 10);
            try
            {
                // The forge's "forge" circle button; its first tab lists the owned scrolls, the first picked.
                UIManager.inst.OpenDlg("Equipment/EquipmentForgeDlg", new EquipmentForgeDlg.Parameter { bagType = BagType.Hero }, true, true, true);
                var dlg = UIManager.inst.GetDlg<EquipmentForgeDlg>("Equipment/EquipmentForgeDlg");
                EquipmentForgeBottom bottom = dlg.content.info.bottom;
                Assert.True(bottom.normalBtn.gameObject.activeSelf);
                int sent = game.Received("Blacksmith:forge").Count;
                bottom.normalBtn.onClick.ForEach(d => d.Execute());
                var args = game.Sent("Blacksmith:forge", sent);
                Assert.Equal(120001, Num(args["scroll_id"]));
                Assert.Equal(9, Num(args["building_id"]));
                Assert.False(UIManager.inst.IsDlgExist("Equipment/EquipmentForgeDlg"));
                Assert.Equal(0, ItemBag.Instance.GetItemCount(47201));
                Assert.Equal(steel, PlayerData.inst.userData.currency.steel);
                // The forge job runs on the forge; its gear can be collected once it is over.
                JobHandle job = JobManager.Instance.GetJob(CityManager.inst.GetBuildingFromID(9).mTrainingJobID);
                Assert.Equal(JobEvent.JOB_FORGE, job.GetJobEvent());
                long end = Num(State.Table("job").OfType<JsonObject>().Single(j => Num(j["job_id"]) == job.GetJobID())["time_end"]);
                Assert.True(game.Until(() => job.IsFinished() && System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= end, 5));

                // The hero forge's collect marker is not in the code base (the dragon knight's is), so
                // the collect goes through EquipmentManager as that marker would send it.
                sent = game.Received("Blacksmith:collect").Count;
                bool collected = false;
                EquipmentManager.Instance.CollectEquipment(BagType.Hero, (ret, data) => collected = ret);
                Assert.Equal(9, Num(game.Sent("Blacksmith:collect", sent)["building_id"]));
                Assert.True(collected);
                Assert.Null(JobManager.Instance.GetSingleJobByClass(JobEvent.JOB_FORGE));
                InventoryItemData gear = DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(bagMax + 1);
                Assert.Equal(130001, gear.internalId);
            }
            finally
            {
                Unseed("user_inventory", "item_id", bagMax + 1);
                Unseed("user_consumable", "item_id", 47201);
                State.Table("job").OfType<JsonObject>().Where(j => Num(j["event_type"]) == 7).ToList().ForEach(j => State.Table("job").Remove(j));
                SetSteel(steel);
                CloseAll();
            }
        }

        [Fact]
        public void DismantlingGearGivesItsSteelBack()
        {
            Seed("user_inventory", Gear(2, 0));
            try
            {
                long steel = PlayerData.inst.userData.currency.steel;
                // As the armory's dismantle button opens it for the selected gear.
                var popup = (EquipmentDecomposePopup)UIManager.inst.OpenPopup("Equipment/EquipmentDecomposePopup", new EquipmentDecomposePopup.Parameter
                {
                    bagType = BagType.Hero,
                    equipmentMainInfo = ConfigManager.inst.GetEquipmentMain(BagType.Hero).GetData(130001),
                    itemID = 2,
                });
                int sent = game.Received("Blacksmith:disassemble").Count;
                popup.OnDecomposeBtnClick();
                Assert.Equal(2, Num(game.Sent("Blacksmith:disassemble", sent)["item_id"]));
                Assert.Null(DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(2));
                Assert.Equal(steel + 10, PlayerData.inst.userData.currency.steel);
                Assert.True(UIManager.inst.IsPopupClear);
            }
            finally
            {
                Unseed("user_inventory", "item_id", 2);
                CloseAll();
            }
        }

        [Fact]
        public void EnhancingGearRaisesItsLevelForSteel()
        {
            Seed("user_inventory", Gear(3, 0));
            long steel = PlayerData.inst.userData.currency.steel;
            SetSteel(steel + 20);
            try
            {
                // The forge's "enhance" circle button, with the gear picked in the list.
                UIManager.inst.OpenDlg("Equipment/EquipmentEnhanceDlg", new EquipmentEnhanceDlg.Parameter { bagType = BagType.Hero, selectedEquipmentItemID = 3 }, true, true, true);
                var dlg = UIManager.inst.GetDlg<EquipmentEnhanceDlg>("Equipment/EquipmentEnhanceDlg");
                Assert.True(dlg.enhanceBtn.gameObject.activeSelf);
                Assert.Equal(steel + 20, PlayerData.inst.userData.currency.steel);
                int sent = game.Received("Blacksmith:enhance").Count;
                dlg.enhanceBtn.onClick.ForEach(d => d.Execute());
                Assert.Equal(3, Num(game.Sent("Blacksmith:enhance", sent)["item_id"]));
                Assert.Equal(1, DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(3).enhanced);
                Assert.Equal(steel, PlayerData.inst.userData.currency.steel);
                // Level 1 is the sword's last: the dialog says so instead of offering another.
                Assert.True(dlg.maxEnhanceLabel.gameObject.activeSelf);
            }
            finally
            {
                SetSteel(steel);
                Unseed("user_inventory", "item_id", 3);
                CloseAll();
            }
        }

        [Fact]
        public void RefiningAGemFeedsAnotherToIt()
        {
            Seed("user_gem", new JsonObject { ["gem_id"] = 3, ["uid"] = 1001, ["config_id"] = 150001, ["level"] = 1, ["exp"] = 0, ["quantity"] = 1, ["inlaid"] = false });
            Seed("user_gem", new JsonObject { ["gem_id"] = 4, ["uid"] = 1001, ["config_id"] = 150001, ["level"] = 1, ["exp"] = 0, ["quantity"] = 1, ["inlaid"] = false });
            try
            {
                // As the gem bag's "refine" opens it for the gem picked.
                UIManager.inst.OpenDlg("Gem/EquipmentGemRefineDlg", new EquipmentGemRefineDlg.Parameter { gemId = 3, slotType = GemConstant.SlotType.lord }, true, true, true);
                var dlg = UIManager.inst.GetDlg<EquipmentGemRefineDlg>("Gem/EquipmentGemRefineDlg");
                GemEnhanceComponent food = dlg._Grid.GetComponentsInChildren<GemEnhanceComponent>(true).Single(c => c.gameObject.activeSelf && c.gemData.ID == 4);
                food.Select = true;
                food.OnToggleChanged();
                dlg.OnEnhanceConfirmClick();
                var confirm = UnityEngine.Object.FindObjectsOfType<GemEnhanceConfirmPopup>().Last(p => p.gameObject.activeInHierarchy);
                int sent = game.Received("UserGem:upgradeMainGem").Count;
                confirm.OnConfirmBtnClick();
                var args = game.Sent("UserGem:upgradeMainGem", sent);
                Assert.Equal(3, Num(args["id"]));
                Assert.Equal(1, Num(args["ate_ids"]["4"]));
                // The eaten gem is gone; its exp_contain (10) went to the refined one.
                Assert.Null(DBManager.inst.DB_Gems.Get(4));
                Assert.Equal(10, DBManager.inst.DB_Gems.Get(3).Exp);
                Assert.True(UIManager.inst.IsPopupClear);
            }
            finally
            {
                Unseed("user_gem", "gem_id", 3);
                Unseed("user_gem", "gem_id", 4);
                CloseAll();
            }
        }

        [Fact]
        public void DestroyingASetGemEmptiesItsSlot()
        {
            Seed("user_gem", new JsonObject { ["gem_id"] = 2, ["uid"] = 1001, ["config_id"] = 150001, ["level"] = 1, ["exp"] = 0, ["quantity"] = 1, ["inlaid"] = true });
            Seed("user_inventory", Gear(4, 0, 2));
            try
            {
                InventoryItemData gear = DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(4);
                bool done = false;
                var popup = (EquipmentGemRemovePopup)UIManager.inst.OpenPopup("Gem/EquipmentGemRemovePopup", new EquipmentGemRemovePopup.Parameter
                {
                    gemData = DBManager.inst.DB_Gems.Get(2),
                    inventoryData = gear,
                    slotIndex = 0,
                    callback = () => done = true,
                });
                popup.OnDestroyPressed();
                int sent = game.Received("UserGem:destroyGem").Count;
                // The confirmation box's "confirm" (its left button).
                UnityEngine.Object.FindObjectsOfType<ChooseConfirmationBox>().Last(b => b.gameObject.activeInHierarchy).OnLeftButtonPressed();
                var args = game.Sent("UserGem:destroyGem", sent);
                Assert.Equal(4, Num(args["inventory_id"]));
                Assert.Equal(0, Num(args["slot_id"]));
                Assert.True(done);
                Assert.Null(DBManager.inst.DB_Gems.Get(2));
                Assert.DoesNotContain(2L, gear.inlaidGems.gemIds);
                Assert.True(UIManager.inst.IsPopupClear);
            }
            finally
            {
                Unseed("user_gem", "gem_id", 2);
                Unseed("user_inventory", "item_id", 4);
                CloseAll();
            }
        }
    }
}
