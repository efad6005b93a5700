/*
 * Shows the benefits and component of one equipment config at a given enhance level, with a button
 * that only closes the popup.
 */
using UnityEngine;
using DB;
using UI;

public class EquipmentInfoPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public int equipmenID;
        public BagType bagType;
        /// <summary>
        /// The config lookup and the component use this value as given, so a caller that leaves it
        /// unset passes -1.
        /// </summary>
        public int enhanceLevel = -1;
    }

    public EquipmentBenefits benefitContent;
    public EquipmentComponent equipComponent;
    public UIButton euipBtn;

    private int equipmentID;
    private int enhanceLevel;
    private ConfigEquipmentMainInfo mainInfo;

    private BagType bagType;
    void Init()
    {
		ConfigEquipmentPropertyInfo equipInfo = ConfigManager.inst.GetEquipmentProperty(bagType).GetDataByEquipIDAndEnhanceLevel(equipmentID, enhanceLevel);

		// If the property config is missing for the given bag, the lookup is retried in the dragon
		// knight bag. That bag type is then kept for the component and main config below.
		if (equipInfo == null)
		{
			bagType = BagType.DragonKnight;
			equipInfo = ConfigManager.inst.GetEquipmentProperty(bagType).GetDataByEquipIDAndEnhanceLevel(equipmentID, enhanceLevel);
		}

		Benefits benefits = equipInfo.benefits;
        benefitContent.Init(benefits);
		equipComponent.FeedData(new EquipmentComponentData(equipmentID, enhanceLevel, bagType, 0));
		mainInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(equipmentID);
        euipBtn.onClick.Add(new EventDelegate(OnOkBtnClick));
    }

    public void OnCloseBtnClick()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnOkBtnClick()
    {
        OnCloseBtnClick();
    }

    void Dispose()
    {
        benefitContent.Dispose();
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        equipmentID = (orgParam as Parameter).equipmenID;
        enhanceLevel = (orgParam as Parameter).enhanceLevel;
        bagType = (orgParam as Parameter).bagType;
        Init();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        Dispose();
        base.OnClose(orgParam);
    }
}
