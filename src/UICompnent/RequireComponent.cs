/*
 * Builds a grid of requirement rows from RequireComponentData. Init clears the grid, works out the
 * owned amount and icon for each element, and calls AddRequirement. AddRequirement clones the
 * prefab for that requirement type under the grid, rewires its get-more button and writes an
 * owned/needed text. Init handles only ITEM, SCROLL, STEEL, QUEUE and ESSENCE elements and skips
 * the other types, although AddRequirement has prefabs for them. The get-more handlers publish a
 * HUD resource event, open the steel or essence dialog, or open a buy popup for the shop entry
 * stored on the clicked row.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UICompnent
{
	public class RequireComponent : ComponentRenderBase
	{
		#region Serialized Fields

		// Smaller Require Button Prefabs

		public GameObject mQueueFullReqBtn;
		public GameObject mBuildingReqBtn;
		public GameObject mWoodReqBtn;
		public GameObject mFoodReqBtn;
		public GameObject mSilverReqBtn;
		public GameObject mOreReqBtn;
		public GameObject mItemReqBtn;
		public GameObject mSteelReqBtn;
		public GameObject mEssenceReqBtn;
		public GameObject mBuildLimitReqBtn;
        public GameObject mRewardHeader;
        public GameObject mRewardHeroXP;
        public GameObject mRewardPower;
        public GameObject mRewardDefault;
		public GameObject mScrollReqBtn;
		
		public UIGrid grid;
		#endregion


		#region Public Interface
		public override void Init()
		{
			// data must be a RequireComponentData. Its bag type decides which scroll config and
			// forge queue count are used.
			RequireComponentData requireData = (data as RequireComponentData);

			// Rows from a previous Init are cleaned out before new ones are added, so calling Init
			// again rebuilds rather than appends.
			ClearGrid();

			List<RequireComponentData.RequireElement> requires = requireData.GetRequires();

			for(int i = 0; i < requires.Count; ++i)
			{
				switch(requires[i].type)
				{
					case RequireComponentData.Requirement.ITEM:
						long intItemID = requires[i].internalID;
						ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(intItemID);

						// An item missing from the item config produces no row.
						if(itemInfo != null)
						{
							long has = ItemBag.Instance.GetItemCount(intItemID);
							int need = (int)requires[i].need;
							var imageName = itemInfo.ImagePath;

							// The internal id travels as text in name. AddRequirement passes it to
							// DB.DatabaseTools.UpdateData with a long for its shop and config
							// lookups.
							AddRequirement(RequireComponentData.Requirement.ITEM, imageName, intItemID.ToString(), has, need, new EventDelegate(this.GetMoreOfItemPressed), showOwnMessage: requires[i].showOwnMessage);
						}
					break;
					case RequireComponentData.Requirement.SCROLL:
						long intScrollID = requires[i].internalID;
						// Scrolls are looked up in the scroll config for the data's bag type. The
						// owned count is that of the scroll's item, while name carries the scroll
						// id so AddRequirement can repeat the lookup.
						ConfigEquipmentScrollInfo eqScrollInfo =
							ConfigManager.inst.GetEquipmentScroll(
								requireData.GetBagType()).GetData(intScrollID);

						if (eqScrollInfo != null)
						{
							var itemInfo2 = ConfigManager.inst.DB_Items.GetItem(eqScrollInfo.itemID);

							long item2Count = ItemBag.Instance.GetItemCount(eqScrollInfo.itemID);
							int need2 = (int) requires[i].need;
							var scrollImageName = eqScrollInfo.ImagePath(requireData.GetBagType());

							AddRequirement(
								RequireComponentData.Requirement.SCROLL, scrollImageName, intScrollID.ToString(),
								item2Count, need2, new EventDelegate(this.GetMoreOfItemPressed),
								showOwnMessage: requires[i].showOwnMessage);
						}
					break;
					case RequireComponentData.Requirement.STEEL:
						string steelImage = "Texture/BuildingConstruction/steel_icon";
						// Steel and essence are read from the player's currency data rather than
						// from the item bag.
						int has2 = (int)PlayerData.inst.userData.currency.steel;
						AddRequirement(RequireComponentData.Requirement.STEEL, steelImage, null, has2, requires[i].need,
						            new EventDelegate(this.OnGetMoreSteelBtnPressed), showOwnMessage: requires[i].showOwnMessage);
						break;
					case RequireComponentData.Requirement.QUEUE:
						string queueImage = "Texture/BuildingConstruction/item_speed_ups";
						// Counts the owned forge queues for the bag type. AddRequirement sets no
						// text for QUEUE rows, so the row keeps what its prefab shows.
						int ownedQueeue = EquipmentManager.Instance.GetOwnForgeQueue(requireData.GetBagType());
						AddRequirement(RequireComponentData.Requirement.QUEUE, queueImage, null, ownedQueeue, (int)requires[i].need,
						               new EventDelegate(this.OnGetMoreSteelBtnPressed), showOwnMessage: requires[i].showOwnMessage);
						break;
					case RequireComponentData.Requirement.ESSENCE:						
						string epImage = "Texture/ItemIcons/emblem_essence";
						int ep = (int)PlayerData.inst.userData.EmblemEssence;
						AddRequirement(RequireComponentData.Requirement.ESSENCE, epImage, null, ep, requires[i].need,
							new EventDelegate(this.OnGetMoreEssenceBtnPressed), showOwnMessage: requires[i].showOwnMessage);
						break;
				}
			}

			// Force reposition.
			grid.repositionNow = true;
		}


		public override void Dispose()
		{
		}

		/// <summary>
		/// Only types with a case in the first switch get a row. amount and need arrive as doubles
		/// and are truncated to long when formatted.
		/// </summary>
		public GameObject AddRequirement(RequireComponentData.Requirement requirement, string icon, string name, double amount, double need, EventDelegate ed = null, bool showOwnMessage = true)
		{
			RequireComponentData requireData = (data as RequireComponentData);

			GameObject requireBtn = null;

			switch(requirement)
			{
				case RequireComponentData.Requirement.FOOD:
					requireBtn = NGUITools.AddChild(this.grid.gameObject, mFoodReqBtn);
					break;
				case RequireComponentData.Requirement.WOOD:
					requireBtn = NGUITools.AddChild(this.grid.gameObject, mWoodReqBtn);
					break;
				case RequireComponentData.Requirement.SILVER:
					requireBtn = NGUITools.AddChild(this.grid.gameObject, mSilverReqBtn);
					break;
				case RequireComponentData.Requirement.ORE:
					requireBtn = NGUITools.AddChild(this.grid.gameObject, mOreReqBtn);
					break;
				case RequireComponentData.Requirement.QUEUE:
					requireBtn = NGUITools.AddChild(this.grid.gameObject, mQueueFullReqBtn);
					break;
				case RequireComponentData.Requirement.LIMIT:
					requireBtn = NGUITools.AddChild(this.grid.gameObject, mBuildLimitReqBtn);
					break;
				case RequireComponentData.Requirement.BUILDING:
					requireBtn = NGUITools.AddChild(this.grid.gameObject, mBuildingReqBtn);
					break;
				case RequireComponentData.Requirement.ITEM:
					requireBtn = NGUITools.AddChild(this.grid.gameObject, mItemReqBtn);
					break;
				case RequireComponentData.Requirement.STEEL:
					requireBtn = NGUITools.AddChild(this.grid.gameObject, mSteelReqBtn);
					break;
				case RequireComponentData.Requirement.SCROLL:
					requireBtn = NGUITools.AddChild(this.grid.gameObject, mScrollReqBtn);
					break;
				case RequireComponentData.Requirement.ESSENCE:
					requireBtn = NGUITools.AddChild(this.grid.gameObject, mEssenceReqBtn);
					break;
			}

			// The clone is activated explicitly, whatever the prefab's own active state is.
			requireBtn.SetActive(true);

			ConstructionRequirementBtn reqBtn = requireBtn.GetComponent<ConstructionRequirementBtn>();

			if (reqBtn != null)
			{
				UIButton uiButton = reqBtn.mGetMoreBtn.GetComponent<UIButton>();
				// Clearing drops any click handlers carried over from the prefab's button, so only
				// ed fires; when ed is null the button has no handler.
				uiButton.onClick.Clear();

				if (ed != null)
				{
					uiButton.onClick.Add(ed);
				}
			}

			// An NGUI color tag pair that wraps the owned amount only when it is below need. For
			// owned 30 of need 100 the text is prefix, the converted 30, postfix, "/" and the
			// converted 100. For owned 150 of need 100 it is plain "150/100", and SetDetails
			// receives amount >= need as true.
			string prefix = "[e71200]";
			string postfix = "[-]";

			switch (requirement)
			{
				case RequireComponentData.Requirement.STEEL:

					string textToShow;
					if (showOwnMessage)
					{
						if (amount < need)
						{
							textToShow = prefix + Utils.ConvertNumberToNormalString((long) amount) + postfix + "/" + Utils.ConvertNumberToNormalString((long) need);
						}
						else
						{
							textToShow = Utils.ConvertNumberToNormalString((long) amount) + "/" + Utils.ConvertNumberToNormalString((long) need);
						}
					
						reqBtn.SetDetails(icon, textToShow, null, amount >= need, true);
					}
					else
					{
						// With showOwnMessage false, only the needed amount is shown, through
						// SetDetails2.
						textToShow = Utils.ConvertNumberToNormalString((long) need);
						reqBtn.SetDetails2(icon, textToShow, string.Empty, false, false, false, string.Empty);
					}
					
					break;
				case RequireComponentData.Requirement.QUEUE:
					// QUEUE rows get only the prefab and the button wiring.
					break;
				case RequireComponentData.Requirement.ESSENCE:
					string epTextToShow;
					if (showOwnMessage)
					{
						if (amount < need)
						{
							epTextToShow = prefix + Utils.ConvertNumberToNormalString((long) amount) + postfix + "/" + Utils.ConvertNumberToNormalString((long) need);
						}
						else
						{
							epTextToShow = Utils.ConvertNumberToNormalString((long) amount) + "/" + Utils.ConvertNumberToNormalString((long) need);
						}
					
						reqBtn.SetDetails(icon, epTextToShow, null, amount >= need, true);
					}
					else
					{
						epTextToShow = Utils.ConvertNumberToNormalString((long) need);
						reqBtn.SetDetails2(icon, epTextToShow, string.Empty, false, false, false, string.Empty);
					}
					break;
				case RequireComponentData.Requirement.ITEM:
					string itemTextToShow;
					if (showOwnMessage)
					{
						if (amount < need)
						{
							itemTextToShow = prefix + Utils.ConvertNumberToNormalString((long) amount) + postfix + "/" + Utils.ConvertNumberToNormalString((long) need);
						}
						else
						{
							itemTextToShow = Utils.ConvertNumberToNormalString((long) amount) + "/" + Utils.ConvertNumberToNormalString((long) need);
						}

						// itemType starts at 0 and is passed by ref to UpdateData along with name,
						// the item internal id that Init sent as text.
						long itemType = 0;
						DB.DatabaseTools.UpdateData(name, ref itemType);

						// shop
						ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(itemType);
						ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemType);
						reqBtn.SetDetails(icon, itemTextToShow, Utils.XLAT(itemInfo.Loc_Name_Id), amount >= need, true);
						// The shop entry stored here is what GetMoreOfItemPressed reads back when
						// this row's get-more button is clicked.
						reqBtn.SetShopInfo(shopInfo);

						reqBtn.SetRequirement(amount, need);
						// The get-more label replaces the default text only when the player is
						// short of the item.
						if (amount < need)
						{
							reqBtn.SetLabel(Utils.XLAT("construction_requirements_get_more"));
						}
					}
					else
					{
						itemTextToShow = Utils.ConvertNumberToNormalString((long) need);
						reqBtn.SetDetails2(icon, itemTextToShow, string.Empty, false, false, false, string.Empty);
					}

					break;
				case RequireComponentData.Requirement.SCROLL:
					string scrollTextToShow;
					if (showOwnMessage)
					{
						if (amount < need)
						{
							scrollTextToShow = prefix + Utils.ConvertNumberToNormalString((long) amount) + postfix + "/" + Utils.ConvertNumberToNormalString((long) need);
						}
						else
						{
							scrollTextToShow = Utils.ConvertNumberToNormalString((long) amount) + "/" + Utils.ConvertNumberToNormalString((long) need);
						}

						long scrollID = 0;
						// Here name holds the scroll id, not an item id, so the scroll config is
						// queried again to reach the item name and the quality background.
						DB.DatabaseTools.UpdateData(name, ref scrollID);

						var eqInfo =
							ConfigManager.inst.GetEquipmentScroll(requireData.GetBagType()).GetData(scrollID);
						var itemInfo = ConfigManager.inst.DB_Items.GetItem(eqInfo.itemID);
						reqBtn.SetDetails(icon, scrollTextToShow, Utils.XLAT(itemInfo.Loc_Name_Id), amount >= need, false);
						reqBtn.SetRequirement(amount, need);
						reqBtn.SetBackImage(eqInfo.QualityImagePath);
					}
					else
					{
						scrollTextToShow = Utils.ConvertNumberToNormalString((long) need);
						reqBtn.SetDetails2(icon, scrollTextToShow, string.Empty, false, false, false, string.Empty);
					}
					
					break;
			}

			return requireBtn;
		}

		/// <summary>
		/// Returns "Speed Up" when the free build-queue building's job has more time left than the
		/// free speed-up allowance, and "Free" otherwise. For example, 400 left with 300 free gives
		/// 100 &gt; 0 and "Speed Up", while 300 left gives 0 and "Free". With no building in flux
		/// it returns the localized get-more text.
		/// </summary>
		private string GetQueueRequireLabelString()
		{
			if (CityManager.inst.GetBuildingsInFlux() >= 1)
			{
				CityManager.BuildingItem b = CityManager.inst.FindFreeBuildQueueFluxBuilding();
				JobHandle speedUpJob = JobManager.Instance.GetJob(b.mBuildingJobID);

				long timeLeft = speedUpJob.LeftTime();
				int freeTime = CityManager.inst.GetFreeSpeedUpTime();

				if (timeLeft - freeTime > 0)
				{
					return "Speed Up";
				}
				else
				{
					return "Free";
				}
			}
			else
			{
				return Utils.XLAT("id_uppercase_get_more");
			}
		}

		// Not all require types have data tied to them so it cannot dynamically pass a function on creation.
		// FSM probably better here since all of the buttons are only here to click on and each requirement needs a different function so keep it like this.
		public void OnGetMoreFoodBtnPressed()
		{
			// Resource rows hand off to the city HUD's resource handling through the event system
			// instead of opening a dialog here.
			GameEngine.Instance.events.Publish_onCityHUDResourceClicked(CityManager.ResourceTypes.FOOD);
		}

		public void OnGetMoreWoodBtnPressed()
		{
			GameEngine.Instance.events.Publish_onCityHUDResourceClicked(CityManager.ResourceTypes.WOOD);
		}

		public void OnGetMoreSilverBtnPressed()
		{
			GameEngine.Instance.events.Publish_onCityHUDResourceClicked(CityManager.ResourceTypes.SILVER);
		}

		public void OnGetMoreOreBtnPressed()
		{
			GameEngine.Instance.events.Publish_onCityHUDResourceClicked(CityManager.ResourceTypes.ORE);
		}

		public void OnGetMoreSteelBtnPressed()
		{
			// Opens SteelItemsDlg by path. Init also wires this same handler to QUEUE rows.
			UI.UIManager.inst.OpenDlg("Equipment/SteelItemsDlg", null, true, true, true);
		}
		public void OnGetMoreEssenceBtnPressed()
		{
			UI.UIManager.inst.OpenDlg("DragonEmblem/DragonEmblemSmeltDlg", null, true, true, true);
		}
		
		public void GetMoreOfItemPressed()
		{
			// UICamera.selectedObject is the clicked get-more button, and its parent holds the
			// ConstructionRequirementBtn. This depends on that prefab layout and on the row having
			// received shop info in AddRequirement.
			ConstructionRequirementBtn reqBtn = UICamera.selectedObject.transform.parent.GetComponent<ConstructionRequirementBtn>();
			ItemUseOrBuyPopup.Parameter param = new ItemUseOrBuyPopup.Parameter();
			param.shop_id = reqBtn.GetShopInfo().internalId;
			param.type = ItemUseOrBuyPopup.Parameter.Type.BuyItem;
			param.onUseOrBuyCallBack = OnBuyCallBack;
			UI.UIManager.inst.OpenPopup("ItemUseOrBuyPopup", param);
		}
		
		
		private void OnBuyCallBack(bool success, object data)
		{
			if (success)
			{
				
			}
		
		}

		private void ClearGrid()
		{
			// Init calls this before adding rows, so it runs once per rebuild.
			UIUtils.CleanGrid(grid);
		}

		#endregion
	}
}
