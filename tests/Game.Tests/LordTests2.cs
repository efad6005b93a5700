using System.Linq;
using DB;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Lord: jobs 36 (another player's profile), 37 (equipment) and 38 (gems) of jobs.md.
    /// </summary>
    [Collection("Game")]
    public class LordTests2
    {
        private readonly GameFixture game;

        public LordTests2(GameFixture game)
        {
            this.game = game;
            game.Fresh();
        }

        private void CloseAll()
        {
            UIManager.inst.CloseAllPopup();
            UIManager.inst.CloseDlg();
            game.Frames(2);
        }

        [Fact]
        public void AnotherPlayersProfileLoadsTheirInfo()
        {
            // As a mail's or the alliance board's sender opens it.
            int sent = game.Received("Player:loadUserBasicInfo").Count;
            UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail", new PlayerProfileDlgDetail.Parameter { uid = 1012 }, true, true, true);
            Assert.Equal(1012, (long)game.Sent("Player:loadUserBasicInfo", sent)["target_uid"]);
            var dlg = UIManager.inst.GetDlg<PlayerProfileDlgDetail>("PlayerProfile/PlayerProfileDlgDetail");
            Assert.Equal("Lone Wanderer", dlg.nameLabel.text);
            Assert.True(dlg.otherPlayerButtons.activeSelf);
            var values = dlg.infoTable.GetComponentsInChildren<PlayerProfileLabelPair>().Select(p => p.valueLabel.text).ToList();
            Assert.Equal(new[] { "--", "1", Utils.FormatThousands("8000"), "0", string.Empty }, values);
            // Their gear setting is off: the panel shows the closed tip.
            Assert.True(dlg.equipmentPanel.m_ClosedTip.activeSelf);
            Assert.False(dlg.equipmentPanel.m_RootNode.activeSelf);
            CloseAll();
        }

        [Fact]
        public void ArmoryPutsAPieceOfGearOnTheLordAndTakesItOff()
        {
            InventoryItemData sword = DBManager.inst.GetInventory(BagType.Hero).GetMyItemByItemID(1);
            Assert.False(sword.isEquipped);
            // The forge's "armory" circle button; its equipment tab lists the owned gear.
            UIManager.inst.publicHUD.OnGamblingBtnPressed();
            var dlg = UIManager.inst.GetDlg<EquipmentTreasuryDlg>("Equipment/EquipmentTreasuryDlg");
            dlg.tabBar.SelectedIndex = 2;
            EquipmentContent content = dlg.equipmentContent;
            Assert.Equal(new long[] { 1 }, content.grid.GetComponentsInChildren<EquipmentRender>().Select(r => r.componentData.itemId));
            Assert.True(content.equipBtn.gameObject.activeSelf);

            int sent = game.Received("Hero:equip").Count;
            content.OnEquipBtnClick();
            Assert.Equal(1, (long)game.Sent("Hero:equip", sent)["item_id"]);
            Assert.True(sword.isEquipped);
            Assert.Equal(1, PlayerData.inst.heroData.equipments.GetSlotEquipID(sword.equipment.type));
            Assert.True(content.removeBtn.gameObject.activeSelf);
            Assert.False(content.equipBtn.gameObject.activeSelf);

            sent = game.Received("Hero:unequip").Count;
            content.OnRemoveBtnClick();
            Assert.Equal(1, (long)game.Sent("Hero:unequip", sent)["item_id"]);
            Assert.False(sword.isEquipped);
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
            UIManager.inst.publicHUD.OnGamblingBtnPressed();
            var dlg = UIManager.inst.GetDlg<EquipmentTreasuryDlg>("Equipment/EquipmentTreasuryDlg");
            dlg.tabBar.SelectedIndex = 2;
            game.Frames(2);
            UICamera.Click(dlg.equipmentContent.info.GetComponentsInChildren<EquipmentGemItem>().Last().GetComponentsInChildren<UIEventListener>()[0].gameObject);
            var popup = Object.FindObjectOfType<EquipmentGemInsetPopup>();
            GemItemSlot gem = popup.m_Grid.GetComponentsInChildren<GemItemSlot>().First(s => s.gameObject.activeSelf);
            long gemId = gem.GemData.ID;
            gem.m_Toggle.value = true;
            gem.OnToggleChanged();
            int sent = game.Received("UserGem:inlayGem").Count;
            popup.OnEmbedGemPressed();
            var args = game.Sent("UserGem:inlayGem", sent);
            Assert.Equal(gemId, (long)args["gem_id"]);
            Assert.Equal(1, (long)args["inventory_id"]);
            Assert.Equal(0, (long)args["slot_id"]);
            Assert.True(DBManager.inst.DB_Gems.Get(gemId).Inlaid);
            Assert.Equal(new[] { gemId }, sword.inlaidGems.gemIds);
            Assert.True(UIManager.inst.IsPopupClear);
            CloseAll();
        }
    }
}
