/*
 * Shows the details of one won auction record. OnShow takes the record from the parameter and
 * classifies it: artifact records skip the lookup, and all others are classified by itemId.
 * ShowRecordInfoContent hides all four detail nodes and shows the one that fits. Props and
 * artifacts are filled straight from their databases. Equipment and equipment scrolls resolve an
 * equipment property entry and go through ShowEquipmentDetails. That method fills the chosen
 * node's component and benefits, then adds one gem widget and at most one suit widget built from
 * prefabs. Both widget lists are shared by the two equipment nodes, and each update destroys the
 * earlier widgets.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class AuctionHallRecordInfoPopup : Popup
{
	public class Parameter : Popup.PopupParameter
	{
		public AuctionRecordItemInfo auctionRecordItemInfo;
	}

	public GameObject normalItemNode;

	public GameObject equipmentItemNode;

	public GameObject equipmentScrollItemNode;

	public GameObject artifactItemNode;

	public UITexture auctionItemTexture;

	public UITexture auctionItemBg;

	public UILabel auctionItemName;

	public UILabel auctionItemDesc;

	public EquipmentBenefits benefitContent;

	public EquipmentComponent equipComponent;

	public EquipmentBenefits benefitScrollContent;

	public EquipmentComponent equipScrollComponent;

	public ItemIconRenderer equipScrollItemRenderer;

	public UILabel equipScrollName;

	public UITexture artifactTexture;

	public UILabel artifactName;

	public UILabel artifactProtectTime;

	public UILabel artifactDesc;

	public EquipmentBenefits artifactBenefitContent;

	public UIScrollView artifactDetailScrollView;

	public UITable artifactDetailTable;

	public Transform equipmentSuitConainerForScroll;

	public Transform equipmentGemConainerForScroll;

	public Transform equipmentSuitContainerForEquipment;

	public Transform equipmentGemContainerForEquipment;

	public UITable scrollInfoContainer;

	public UITable equipmentInfoContainer;

	private AuctionRecordItemInfo _itemInfo;

	private AuctionHelper.AuctionItemType _auctionItemType;

	/// <summary>
	/// Suit widgets made by UpdateEquipmentSuitBenefit. The list holds at most one, because each
	/// update first destroys the earlier ones.
	/// </summary>
	private List<EquipmentSuitItem> allEquipmentSuitItem = new List<EquipmentSuitItem>();

	private List<EquipmentGemItem> _allEquipmentGemItem = new List<EquipmentGemItem>();

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		Parameter parameter = orgParam as Parameter;
		if (parameter != null)
		{
			_itemInfo = parameter.auctionRecordItemInfo;
		}
		_auctionItemType = ((!_itemInfo.IsArtifact) ? AuctionHelper.Instance.GetAuctionItemType(_itemInfo.itemId) : AuctionHelper.AuctionItemType.ARTIFACT);
		ShowRecordInfoContent();
	}

	public void OnCloseBtnPressed()
	{
		UIManager.inst.ClosePopup(ID);
	}

	private void ShowRecordInfoContent()
	{
		// Hiding everything first leaves only the matched node visible. A type with no case below
		// leaves all four nodes hidden.
		HideAllAuctionDetail();
		switch (_auctionItemType)
		{
		case AuctionHelper.AuctionItemType.PROPS:
			ShowAuctionPropsDetail(_itemInfo.itemId);
			break;
		case AuctionHelper.AuctionItemType.EQUIPMENT:
		// Both equipment kinds share one path. The bag type is worked out again inside from the
		// item id.
		case AuctionHelper.AuctionItemType.DK_EQUIPMENT:
			ShowAuctionEquipmentDetail(_itemInfo.itemId);
			break;
		case AuctionHelper.AuctionItemType.EQUIPMENT_SCROLL:
		case AuctionHelper.AuctionItemType.DK_EQUIPMENT_SCROLL:
			ShowAuctionEquipmentScrollDetail(_itemInfo.itemId);
			break;
		case AuctionHelper.AuctionItemType.ARTIFACT:
			// Artifacts are looked up by itemArtifactId, not itemId.
			ShowAuctionArtifactDetail(_itemInfo.itemArtifactId);
			break;
		}
	}

	private void ShowAuctionPropsDetail(long itemId)
	{
		ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
		if (item != null)
		{
			auctionItemDesc.text = item.LocDescription;
			Utils.SetItemBackground(auctionItemBg, item.internalId);
			Utils.SetItemName(auctionItemName, item.internalId);
			BuilderFactory.Instance.HandyBuild(auctionItemTexture, item.ImagePath);
		}
		// The props node is shown even when the item is not found in the database.
		NGUITools.SetActive(normalItemNode, true);
	}

	private void ShowAuctionEquipmentDetail(long itemId)
	{
		// Picks the bag from the item's own type: DragonKnight for DK_EQUIPMENT, Hero otherwise.
		AuctionHelper.AuctionItemType auctionItemType = AuctionHelper.Instance.GetAuctionItemType(itemId);
		BagType bagType = BagType.Hero;
		switch (auctionItemType)
		{
		case AuctionHelper.AuctionItemType.EQUIPMENT:
			bagType = BagType.Hero;
			break;
		case AuctionHelper.AuctionItemType.DK_EQUIPMENT:
			bagType = BagType.DragonKnight;
			break;
		}
		ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
		if (item != null)
		{
			// The property key is the item ID with "_0" appended; ID 1234 gives "1234_0".
			ShowEquipmentDetails(item.ID + "_0", bagType);
		}
	}

	private void ShowAuctionEquipmentScrollDetail(long itemId)
	{
		AuctionHelper.AuctionItemType auctionItemType = AuctionHelper.Instance.GetAuctionItemType(itemId);
		BagType bagType = BagType.Hero;
		switch (auctionItemType)
		{
		case AuctionHelper.AuctionItemType.EQUIPMENT_SCROLL:
			bagType = BagType.Hero;
			break;
		case AuctionHelper.AuctionItemType.DK_EQUIPMENT_SCROLL:
			bagType = BagType.DragonKnight;
			break;
		}
		ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
		if (item != null)
		{
			// Follows a chain of lookups: the item's internal id gives the scroll config, its
			// equipment id gives the main config, and that config's ID plus "_0" gives the
			// property entry. The icon and name are set whenever the scroll config exists, even if
			// the main config is missing.
			ConfigEquipmentScrollInfo dataByItemID = ConfigManager.inst.GetEquipmentScroll(bagType).GetDataByItemID(item.internalId);
			if (dataByItemID != null)
			{
				ConfigEquipmentMainInfo data = ConfigManager.inst.GetEquipmentMain(bagType).GetData(dataByItemID.equipmenID);
				if (data != null)
				{
					ShowEquipmentDetails(data.ID + "_0", bagType, true);
				}
				equipScrollItemRenderer.ItemId = itemId;
				equipScrollName.text = item.LocName;
				// The color is copied after ShowEquipmentDetails has run, so it takes whatever
				// that call left on the scroll component's name label.
				equipScrollName.color = equipScrollComponent.equipmentScrollName.color;
			}
		}
	}

	private void ShowAuctionArtifactDetail(long itemId)
	{
		ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(itemId);
		if (artifactInfo != null)
		{
			BuilderFactory.Instance.HandyBuild(artifactTexture, artifactInfo.ImagePath);
			artifactName.text = artifactInfo.Name;
			// Every artifact shows the same fixed span of 259200 seconds, which is 3 days.
			artifactProtectTime.text = Utils.FormatTime(259200L, false, false, true);
			artifactDesc.text = artifactInfo.Description;
			artifactBenefitContent.Init(artifactInfo.benefits);
			// The artifact node is switched on below before this delayed layout runs.
			Utils.ExecuteInSecs(0.01f, delegate
			{
				artifactDetailTable.repositionNow = true;
				artifactDetailTable.Reposition();
				artifactDetailScrollView.ResetPosition();
			});
		}
		NGUITools.SetActive(artifactItemNode, true);
	}

	/// <summary>
	/// The two branches match apart from the node, component, benefit list, containers and table
	/// they use. If no property entry exists, no node is shown. The gem and suit lists are shared,
	/// so filling one node destroys widgets left in the other.
	/// </summary>
	private void ShowEquipmentDetails(string equipmentId, BagType bagType, bool isEquipmentScroll = false)
	{
		ConfigEquipmentPropertyInfo data = ConfigManager.inst.GetEquipmentProperty(bagType).GetData(equipmentId);
		if (data != null)
		{
			if (isEquipmentScroll)
			{
				NGUITools.SetActive(equipmentScrollItemNode, true);
				equipScrollComponent.FeedData(new EquipmentComponentData(data.equipID, 0L, bagType, 0L));
				benefitScrollContent.Init(data.benefits);
				UpdateEquipmentGem(bagType, data.equipID, equipmentGemConainerForScroll);
				UpdateEquipmentSuitBenefit(bagType, data.equipID, equipmentSuitConainerForScroll);
				// The table is repositioned after the gem and suit widgets are added, so its
				// layout includes them.
				scrollInfoContainer.repositionNow = true;
				scrollInfoContainer.Reposition();
			}
			else
			{
				NGUITools.SetActive(equipmentItemNode, true);
				equipComponent.FeedData(new EquipmentComponentData(data.equipID, 0L, bagType, 0L));
				benefitContent.Init(data.benefits);
				UpdateEquipmentGem(bagType, data.equipID, equipmentGemContainerForEquipment);
				UpdateEquipmentSuitBenefit(bagType, data.equipID, equipmentSuitContainerForEquipment);
				equipmentInfoContainer.repositionNow = true;
				equipmentInfoContainer.Reposition();
			}
		}
	}

	private void HideAllAuctionDetail()
	{
		NGUITools.SetActive(normalItemNode, false);
		NGUITools.SetActive(equipmentItemNode, false);
		NGUITools.SetActive(equipmentScrollItemNode, false);
		NGUITools.SetActive(artifactItemNode, false);
	}

	private void ClearEquipmentSuitItem()
	{
		foreach (EquipmentSuitItem item in allEquipmentSuitItem)
		{
			// Unity's bool conversion skips entries whose object has already been destroyed.
			if ((bool)item)
			{
				// Detaching before Destroy takes the widget out of its container at once.
				// Otherwise it would stay until the deferred destruction happens later in the
				// frame.
				item.transform.parent = null;
				UnityEngine.Object.Destroy(item.gameObject);
			}
		}
		allEquipmentSuitItem.Clear();
	}

	private void UpdateEquipmentSuitBenefit(BagType bagType, long equipmentId, Transform parent)
	{
		ClearEquipmentSuitItem();
		ConfigEquipmentMainInfo data = ConfigManager.inst.GetEquipmentMain(bagType).GetData(equipmentId);
		// With no main config or a suitGroup of 0, no widget is created, but the old one has still
		// been cleared.
		if (data != null && data.suitGroup != 0)
		{
			GameObject obj = UnityEngine.Object.Instantiate(AssetManager.Instance.HandyLoad("Prefab/UI/Common/EquipmentSuitItem")) as GameObject;
			// The parent is set with world position kept. Local scale and position are then reset,
			// so the widget sits at the container origin at unit scale.
			obj.transform.SetParent(parent, true);
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = Vector3.zero;
			obj.SetActive(true);
			EquipmentSuitItem component = obj.GetComponent<EquipmentSuitItem>();
			// The suit data is asked for with the current player's uid.
			component.SetData(PlayerData.inst.uid, bagType, data.suitGroup);
			allEquipmentSuitItem.Add(component);
		}
	}

	private void ClearEquipmentGemItem()
	{
		foreach (EquipmentGemItem item in _allEquipmentGemItem)
		{
			item.transform.parent = null;
			UnityEngine.Object.Destroy(item.gameObject);
		}
		_allEquipmentGemItem.Clear();
	}

	/// <summary>
	/// Unlike the suit widget, a gem widget is created every time this runs, with no config check
	/// here.
	/// </summary>
	private void UpdateEquipmentGem(BagType bagType, long equipmentInternalId, Transform parent)
	{
		ClearEquipmentGemItem();
		GameObject obj = UnityEngine.Object.Instantiate(AssetManager.Instance.HandyLoad("Prefab/UI/Common/EquipmentGemItem")) as GameObject;
		obj.transform.SetParent(parent, true);
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;
		obj.SetActive(true);
		EquipmentGemItem component = obj.GetComponent<EquipmentGemItem>();
		component.SetData(bagType, equipmentInternalId);
		_allEquipmentGemItem.Add(component);
	}
}
