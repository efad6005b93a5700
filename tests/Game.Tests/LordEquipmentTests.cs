/*
 * Drives the live game UI through the shared fixture to check another player's profile, the
 * armory's gear flow and gem setting. Each test opens screens the way a player would and calls
 * their handlers directly. It reads the fixture's count of a request before acting and then reads
 * the request at that index, so only the request this action caused is checked. The request's
 * arguments are then compared with the client's local data. CloseAll ends every test so the next
 * one starts with no popup or dialog open.
 */
using System.Linq;
using DB;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Lord: another player's profile, equipment and gems.
    /// </summary>
    [Collection("Game")]
    public class LordEquipmentTests
    {
        /// <summary>
        /// One fixture instance is shared by every class in the "Game" collection, so scene and
        /// server state carry over unless Fresh resets them.
        /// </summary>
        private readonly GameFixture game;

        /// <summary>
        /// xUnit builds a new instance for every test, so Fresh runs before each one.
        /// </summary>
        public LordEquipmentTests(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        /// <summary>
        /// Popups are closed before the dialog under them, and two frames let the closing take
        /// effect before the next test reads the scene.
        /// </summary>
        private void CloseAll()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            game.Frames(2);
        }

        /// <summary>The forge's armory button, then the armory's tab of that index (the first button of its pair).</summary>
        internal static EquipmentTreasuryDlg OpenArmory(int tab)
        {
            Scene.TapAndPress("forge", "armory");
            var dlg = UIManager.inst.GetDlg<EquipmentTreasuryDlg>("Equipment/EquipmentTreasuryDlg");
            // The tab bar's buttons come in pairs, so tab N is the button at index 2N; tab 2, the
            // equipment tab, is index 4.
            dlg.tabBar.bar.OnClickHandler(dlg.tabBar.bar.buttons[tab * 2]);
            return dlg;
        }

        [Fact]
        public void AnotherPlayersProfileLoadsTheirInfo()
        {
            // The profile's leaderboards, the power ranking: a player's row, and their info's look-up button.
            UIManager.inst.publicHUD.OnAvatarBtnPressed();
            UIManager.inst.GetDlg<PlayerProfileDlg>("PlayerProfile/PlayerProfileDlg").OnLeaderBoradBtPress();
            // The leaderboard load count is taken before the ranking tap, so the Sent call below
            // reads only the request that tap makes.
            int loaded = game.Received("Player:loadUserLeaderboard").Count;
            // The ranking row is found by its localized title rather than by position, so a change
            // in row order does not pick the wrong board.
            Object.FindObjectsOfType<RankEntranceItem>().Single(i => i.titleText.text == I2.Loc.ScriptLocalization.Get("leaderboards_uppercase_individual_power", true)).OnOptionItemClicked();
            game.Sent("Player:loadUserLeaderboard", loaded);
            Object.FindObjectsOfType<LeaderDetailItem>().Single(r => r.Name.text.Contains("Lone Wanderer")).OnItemClicked();
            int sent = game.Received("Player:loadUserBasicInfo").Count;
            Object.FindObjectOfType<LeaderBoardPlayerInfo>().OnLookUpBtnClicked();
            // Request arguments are numeric JSON values, so they are cast to long before being
            // compared.
            Assert.Equal(1012, (long)game.Sent("Player:loadUserBasicInfo", sent)["target_uid"]);
            var dlg = UIManager.inst.GetDlg<PlayerProfileDlgDetail>("PlayerProfile/PlayerProfileDlgDetail");
            Assert.Equal("Lone Wanderer", dlg.nameLabel.text);
            Assert.True(dlg.otherPlayerButtons.activeSelf);
            var values = dlg.infoTable.GetComponentsInChildren<PlayerProfileLabelPair>().Select(p => p.valueLabel.text).ToList();
            // These are the info table's values in its row order; the third uses the same
            // thousands formatting as the dialog, and the last row shows an empty string.
            Assert.Equal(new[] { "--", "1", Utils.FormatThousands("8000"), "0", string.Empty }, values);
            // Their gear setting is off: the panel shows the closed tip.
            Assert.True(dlg.equipmentPanel.m_ClosedTip.activeSelf);
            Assert.False(dlg.equipmentPanel.m_RootNode.activeSelf);
            CloseAll();
        }

        [Fact]
        public void ArmoryPutsGearOnTheLordReplacesItAndTakesItOff()
        {
            // Item 1 is the sword; it starts unequipped in the fresh state, which the equip step
            // below depends on.
            InventoryItemData sword = DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(1);
            Assert.False(sword.isEquipped);
            // The forge's "armory" circle button; its equipment tab lists the owned gear, the sword first.
            EquipmentContent content = OpenArmory(2).equipmentContent;
            var gear = content.grid.GetComponentsInChildren<EquipmentRender>().Select(r => r.componentData.itemId).ToList();
            // Both id lists are sorted, so the grid must show exactly the owned gear whatever its
            // order; the next check then fixes the sword as the first cell.
            Assert.Equal(DBManager.inst.GetInventory(BagType.Hero).GetMyItemList().Select(i => i.itemId).OrderBy(i => i), gear.OrderBy(i => i));
            Assert.Equal(1, gear[0]);

            // Another sword picked and put on; the sword picked again replaces it.
            UICamera.Click(content.grid.GetComponentsInChildren<EquipmentRender>().First(r => r.componentData.itemId == 4).gameObject);
            Assert.True(content.equipBtn.gameObject.activeSelf);
            int sent = game.Received("Hero:equip").Count;
            content.OnEquipBtnClick();
            Assert.Equal(4, (long)game.Sent("Hero:equip", sent)["item_id"]);
            // The slot is looked up by the sword's equipment type, so item 4 taking it shows that
            // both items share one slot.
            Assert.Equal(4, PlayerData.inst.heroData.equipments.GetSlotEquipID(sword.equipment.type));
            UICamera.Click(content.grid.GetComponentsInChildren<EquipmentRender>().First(r => r.componentData.itemId == 1).gameObject);
            // With item 4 now in the shared slot, selecting the sword offers replace instead of
            // equip.
            Assert.True(content.replaceBtn.gameObject.activeSelf);
            sent = game.Received("Hero:replaceEquipment").Count;
            content.OnReplaceBtnClick();
            var args = game.Sent("Hero:replaceEquipment", sent);
            // old_item_id is the worn item and new_item_id is the picked one; after the reply,
            // item 4 is marked unequipped and the sword equipped.
            Assert.Equal(4, (long)args["old_item_id"]);
            Assert.Equal(1, (long)args["new_item_id"]);
            Assert.False(DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(4).isEquipped);
            Assert.True(sword.isEquipped);
            Assert.Equal(1, PlayerData.inst.heroData.equipments.GetSlotEquipID(sword.equipment.type));
            // When the selected item is the worn one, remove is shown and equip is hidden.
            Assert.True(content.removeBtn.gameObject.activeSelf);
            Assert.False(content.equipBtn.gameObject.activeSelf);

            sent = game.Received("Hero:unequip").Count;
            content.OnRemoveBtnClick();
            Assert.Equal(1, (long)game.Sent("Hero:unequip", sent)["item_id"]);
            Assert.False(sword.isEquipped);
            // A slot id of 0 means the slot is empty.
            Assert.Equal(0, PlayerData.inst.heroData.equipments.GetSlotEquipID(sword.equipment.type));
            Assert.True(content.equipBtn.gameObject.activeSelf);
            CloseAll();
        }

        [Fact]
        public void AGemIsSetIntoAnOpenSlotOfTheGear()
        {
            InventoryItemData sword = DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(1);
            // The armory's equipment tab shows the sword's gem slots below its info; its open slot
            // lists the bag's free gems of the slot's type.
            var dlg = OpenArmory(2);
            // Two frames let the gem slots under the sword's info be built before they are
            // searched.
            game.Frames(2);
            // The last gem item is the one clicked, and its first event listener is the object
            // that receives the tap.
            UICamera.Click(dlg.equipmentContent.info.GetComponentsInChildren<EquipmentGemItem>().Last().GetComponentsInChildren<UIEventListener>()[0].gameObject);
            var popup = Object.FindObjectOfType<EquipmentGemInsetPopup>();
            // Only an active slot is picked, so hidden cells in the popup's grid are never chosen.
            GemItemSlot gem = popup.m_Grid.GetComponentsInChildren<GemItemSlot>().First(s => s.gameObject.activeSelf);
            long gemId = gem.GemData.ID;
            // The toggle value is set and its handler is called by hand, because setting the value
            // alone does not run the selection code here.
            gem.m_Toggle.value = true;
            gem.OnToggleChanged();
            int sent = game.Received("UserGem:inlayGem").Count;
            popup.OnEmbedGemPressed();
            var args = game.Sent("UserGem:inlayGem", sent);
            Assert.Equal(gemId, (long)args["gem_id"]);
            Assert.Equal(1, (long)args["inventory_id"]);
            // inventory_id is the sword's id, and the slot opened from the info reports itself as
            // slot 0.
            Assert.Equal(0, (long)args["slot_id"]);
            Assert.True(DBManager.inst.DB_Gems.Get(gemId).Inlaid);
            Assert.Equal(new[] { gemId }, sword.inlaidGems.gemIds);
            // Embedding closes the inset popup, so no popup remains open.
            Assert.True(UIManager.inst.IsPopupClear);
            CloseAll();
        }
    }
}
