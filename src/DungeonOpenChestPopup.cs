/*
 * Popup for a room chest in the dungeon. On show it displays the chest item, its count and its
 * total weight, and checks whether the bag has room for it. Opening the chest sends a request; on
 * success it clears the room's chests, marks the room event completed and closes. The inventory
 * button swaps this popup for the inventory popup.
 */
using UI;
using UnityEngine;
using Hashtable = Utils.Hashtable;
using System;

public class DungeonOpenChestPopup : Popup
{
	public const string POPUP_TYPE = "DragonKnight/DungeonOpenChestPopup";
	
	public class Parameter : Popup.PopupParameter
	{
		public RoomChest roomChest;
	}

    [SerializeField]
    private Panel panel;
    RoomChest roomChest;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
        // The chest comes from the Parameter passed each time the popup is shown, so the content
        // is rebuilt on every show.
        roomChest = (orgParam as Parameter).roomChest;
        InitUI();
	}

    [Serializable]
    protected class Panel
    {
        public UITexture itemImage;
        public UILabel itemName;
        public UILabel itemValue;
        public UILabel itemDescription;
        public UILabel weight;

        public GameObject capacityStatus;
        public GameObject unCapactyStatus;
		public UILabel warningLabel;
    }

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide (orgParam);
	}

	public void OnCloseBtnClick()
	{
		UIManager.inst.ClosePopup(ID, null);
	}

	public void OnOpenBtnClick()
	{
        string url = "dragonKnight:openDungeonChest";
        RequestManager.inst.SendRequest(url, null, (ret, data) =>
        {
            if (ret)
            {
                DragonKnightSystem.Instance.RoomManager.CurrentRoom.ClearAllChest();
                DragonKnightSystem.Instance.RoomManager.CurrentRoomEventCompelted(false);
                UIManager.inst.ClosePopup(ID, null);
            }
        }, true);
	}

    public void OnInventoryBtnClick()
    {
        UIManager.inst.ClosePopup(ID, null);
        UIManager.inst.OpenPopup("DragonKnight/DragonKnightDungeonInventoryPopup", null);
    }

    void InitUI()
    {
        var itemData = ConfigManager.inst.DB_Items.GetItem(roomChest.itemId);
        BuilderFactory.Instance.HandyBuild(panel.itemImage, itemData.ImagePath, null, true);
        panel.itemName.text = itemData.LocName;
        panel.itemValue.text = "X" + roomChest.itemCount;
        panel.itemDescription.text = itemData.LocDescription;
        panel.weight.text = (itemData.DungeonWeight * roomChest.itemCount).ToString();

        var info = DB.DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0);
        var data = DB.DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
        var capacity = data.Capacity;

        bool containItem = DB.DBManager.inst.DB_DragonKnightDungeon.GetDragonKnightDungeonData(0).BagData.ContainsKey(itemData.internalId);
        // An item the bag does not hold yet takes one more slot; stacking onto an existing entry
        // takes none.
        int currentBagCount = info.CurrentBagCount + (containItem ? 0 : 1);
        // Weight check example: unit weight 2, count 3, 10 already carried and capacity 15 gives
        // 16 > 15, so there is not enough capacity.
        bool capacityIsEnough = capacity >= itemData.DungeonWeight * roomChest.itemCount + info.CurrentBagCapacity;
        bool slotsIsEnough = currentBagCount <= data.BagAmount;
        if (capacityIsEnough && slotsIsEnough)
        {
            panel.capacityStatus.SetActive(true);
            panel.unCapactyStatus.SetActive(false);
        }
        else
        {
            panel.capacityStatus.SetActive(false);
            panel.unCapactyStatus.SetActive(true);
            // When both checks fail, the capacity message shows; the slots message shows only when
            // capacity is enough.
            panel.warningLabel.text = capacityIsEnough ? Utils.XLAT("dragon_knight_satchel_slots_full_description") : Utils.XLAT("dragon_knight_satchel_capacity_full_description");
        }
    }
}
