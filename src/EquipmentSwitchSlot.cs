/*
 * Drives one numbered outfit slot in a row of hero equipment presets. SetData gives the slot its
 * type, its own index and the picked index, while RefreshUI updates only the picked index. Both
 * redraw through UpdateUI, which greys locked slots and highlights the picked one. A slot is open
 * while its index is within 1 plus the unlocked count from benefits, or while it is the picked
 * one. Clicking an open hero slot asks the server to switch outfits, and clicking a locked one
 * offers the VIP level that unlocks it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UI;
using DB;

public class EquipmentSwitchSlot : MonoBehaviour
{
	public UILabel sortIndexText;
    public GameObject highlightNode;

	private EquipmentType _equipmentType;
	private int _curSortIndex;
	private int _curPickedIndex;
    
	public void SetData(EquipmentType equipmentType, int curSortIndex, int curPickedIndex)
	{
		_equipmentType = equipmentType;
		_curSortIndex = curSortIndex;
		_curPickedIndex = curPickedIndex;

        UpdateUI();
	}

    public void RefreshUI(int curPickedIndex)
	{
		_curPickedIndex = curPickedIndex;

        UpdateUI();
	}

	public void OnItemSlotClicked()
	{
		// Clicking the slot that is already picked does nothing.
		if(_curPickedIndex == _curSortIndex)
		{
			return;
		}

		if(IsCurrentSlotAvailabe())
		{
			// Both branches act only for hero slots; other types do nothing on click.
			if(_equipmentType == EquipmentType.Hero)
			{
				// Equipped items are captured before the request so their benefits can be compared
				// after the switch.
				var oldEquipedEquipmentInfos = Utils.GetAllEquipedItemData(BagType.Hero);
				Hashtable postData = new Hashtable();
				postData.Add("uid", PlayerData.inst.uid);
				postData.Add("outfit_index", _curSortIndex);
				RequestManager.inst.SendRequest("Hero:changeOutfit", postData, (bool ret, object data) => {
					if(ret)
					{
						// Marks this slot as picked, which turns on its highlight.
						RefreshUI(_curSortIndex);
                        UIManager.inst.toast.Show(Utils.XLAT("toast_equipment_quick_equip_success"));
                        var newEquipedEquipmentInfos = Utils.GetAllEquipedItemData(BagType.Hero);
                        List<Benefits.BenefitValuePair> removedList, addedList;
                        ConfigEquipmentSuitEnhanceInfo removedSuitEnhanceInfo, addedSuitEnhanceInfo;
                        Utils.GetEquipmentBenefitChangeInfoAfterReequipAll(BagType.Hero, oldEquipedEquipmentInfos, newEquipedEquipmentInfos, out removedList, out addedList, out removedSuitEnhanceInfo, out addedSuitEnhanceInfo);
                        // The tip appears only when some benefit or suit bonus was removed or
                        // added.
                        if(removedList.Count > 0 || addedList.Count > 0 || removedSuitEnhanceInfo != null || addedSuitEnhanceInfo != null)
                        {
                            UIManager.inst.ShowEquipmentSuitBenefitChangeTip(addedList, removedList, removedSuitEnhanceInfo, addedSuitEnhanceInfo);
                        }
					}
				});
			}
		}
		else
		{
			if(_equipmentType == EquipmentType.Hero)
			{
				Dictionary<string, string> replace = new Dictionary<string, string>();
				replace.Add("0", GetShouldActiveVipLevel().ToString());
				MessageBoxWith1Button.Parameter messageBoxParams = new MessageBoxWith1Button.Parameter();
				messageBoxParams.Title = Utils.XLAT("equipment_quick_equip_unlock_title");
				messageBoxParams.Content = ScriptLocalization.GetWithPara("equipment_quick_equip_unlock_description", replace, true);
				messageBoxParams.Okay = Utils.XLAT("vip_activate_button");
				messageBoxParams.OkayCallback += Skip2VipView;
				UIManager.inst.OpenPopup("MessageBoxWith1Button", messageBoxParams);
			}
		}
	}

	/// <summary>
	/// Asks for the VIP level whose benefit grants _curSortIndex-1 extra slots, since one slot is
	/// free; slot 3 needs 2.
	/// </summary>
	private int GetShouldActiveVipLevel()
	{
		return ConfigManager.inst.DB_VIP_Level.GetVipLevelByBenefitNeed(
						"prop_equipment_save_base_value",
						"prop_equipment_save_value",
						_curSortIndex-1);
	}

	private void Skip2VipView()
	{
		UIManager.inst.OpenDlg("VIP/VipBaseDlg",new VIPBacePopup.Parameter(){nextVipLevel = GetShouldActiveVipLevel()});
	}

	private int GetEquipCanSwitchCount()
	{
		// Starts at the one free slot. For example, a calculated value of 2.7 is truncated to 2,
		// giving 3 slots, and any result below 1 is raised to 1.
		int tmpBaseNum = 1;
        switch(_equipmentType)
        {
            case EquipmentType.Hero:
			{
				float totaolData = DBManager.inst.DB_Local_Benefit.Get("prop_equipment_save_base_value").total;
				tmpBaseNum += (int)ConfigManager.inst.DB_BenefitCalc.GetFinalData(totaolData, "calc_equipment_save");
			}
            break;
        }
        return tmpBaseNum > 1 ? tmpBaseNum : 1;
	}

	private bool IsCurrentSlotAvailabe()
	{
		// The picked slot stays usable even if the unlocked count later falls below its index.
		return _curSortIndex <= GetEquipCanSwitchCount() || _curPickedIndex == _curSortIndex;
	}

	private void UpdateUI()
	{
		sortIndexText.text = _curSortIndex.ToString();

        if(!IsCurrentSlotAvailabe())
	    {
            GreyUtility.Grey(gameObject);
	    }
	    else
	    {
            GreyUtility.Normal(gameObject);
	    }
		NGUITools.SetActive(highlightNode, _curSortIndex == _curPickedIndex);
	}
}
