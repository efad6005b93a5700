/*
 * Dialog for one alliance warehouse, found by the building config id passed in Parameter. It shows
 * a title with the alliance acronym, the total weight and people stored, and a per-member list
 * filled through the slot container. The demolish button is enabled only when the warehouse
 * belongs to the player's alliance and the player is R4 or R5. Clicking it shows a localized
 * confirmation box; confirming sends a take-back request with the building's world and map
 * position, then closes the dialog without waiting for a reply.
 */
using UnityEngine;
using System.Collections;
using DB;
using I2.Loc;
using UI;

public class AllianceWarehouseDetailDlg : UI.Dialog
{
    public class Parameter : UI.Dialog.DialogParameter
    {
        public long warehouesConfigId;
    }

    public UILabel                              m_titleLabel;
    public UILabel                              m_totalStoredWeightLabel;
    public UILabel                              m_totalStoredPeopleLabel;
    public UIButton                             m_demolishButton;
    public AllianceStorageSlotItemContainer     m_slotContainer;
    protected Parameter                         m_Parameter;

    public override void OnOpen(UI.UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // UpdateUI, ConfirmDemolish and GetTitle all read warehouesConfigId from this, so the
        // dialog must be opened with a Parameter.
        m_Parameter = orgParam as Parameter;
        UpdateUI();
    }

    public override void OnClose(UI.UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }

    protected void UpdateUI()
    {
        AllianceWareHouseData warehouseData = DBManager.inst.DB_AllianceWarehouse.GetMyWarehouseDataByBuildingConfigId(m_Parameter.warehouesConfigId);
        // With no warehouse data, the labels, button state and member list keep whatever they
        // showed before.
        if (null == warehouseData)
        {
            return;
        }

        m_titleLabel.text = GetTitle();
        m_totalStoredWeightLabel.text = Utils.FormatShortThousandsLong(warehouseData.TotalResourceWeightStored);
        m_totalStoredPeopleLabel.text = warehouseData.TotalPeopleStored.ToString();

        // Two checks decide the button: the warehouse must be in the player's own alliance, and
        // the player's rank must be R5 or R4. Every other case disables it.
        if (PlayerData.inst.allianceId == warehouseData.AllianceId)
        {
            if (Utils.IsR5Member() || Utils.IsR4Member())
            {
                m_demolishButton.isEnabled = true;
            }
            else
            {
                m_demolishButton.isEnabled = false;
            }
        }
        else
        {
            m_demolishButton.isEnabled = false;
        }

        // The member rows are filled last, after the totals and button state.
        m_slotContainer.SetWarehouseData(warehouseData);
    }

    public void OnDemolishButtonClicked()
    {
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(m_Parameter.warehouesConfigId);

        if (null == info)
        {
            return;
        }

        var buildingName = ScriptLocalization.Get(info.BuildName, true);
        var bodyMessage = string.Format(ScriptLocalization.Get("alliance_buildings_confirm_demolish_description", true), buildingName);
        var title = ScriptLocalization.Get("alliance_buildings_confirm_placement_button", true);
        var okString = ScriptLocalization.Get("id_uppercase_confirm", true);
        var cancelString = ScriptLocalization.Get("id_uppercase_cancel", true);

        // ConfirmDemolish is passed as the OK callback; cancel has no handler, so it only closes
        // the box.
        UIManager.inst.ShowConfirmationBox(title, bodyMessage, okString, cancelString, ChooseConfirmationBox.ButtonState.OKCancelButton, ConfirmDemolish, null, null);  
    }

    protected void ConfirmDemolish()
    {
        // The data is fetched again at confirm time. If the warehouse has gone by then, nothing is
        // sent and the dialog stays open.
        AllianceWareHouseData warehouseData = DBManager.inst.DB_AllianceWarehouse.GetMyWarehouseDataByBuildingConfigId(m_Parameter.warehouesConfigId);
        if (null == warehouseData)
        {
            return;
        }

        //destory building
        Hashtable postData = new Hashtable();
        // The request identifies the building by its world id under "k" and its map coordinates
        // under "x" and "y".
        postData["k"] = warehouseData.WorldId;
        postData["x"] = warehouseData.MapX;
        postData["y"] = warehouseData.MapY;

        // No response callback is given, and the dialog closes right after sending.
        MessageHub.inst.GetPortByAction("Map:takeBackAllianceBuilding").SendRequest(postData, null, true);

        OnCloseButtonPress();
    }

    protected string GetTitle()
    {
        // The title stays empty unless the warehouse data, the building config and the owning
        // alliance are all found.
        string result = string.Empty;
        AllianceWareHouseData warehouseData = DBManager.inst.DB_AllianceWarehouse.GetMyWarehouseDataByBuildingConfigId(m_Parameter.warehouesConfigId);
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(m_Parameter.warehouesConfigId);

        if (null != warehouseData && null != info)
        {
            AllianceData data = DBManager.inst.DB_Alliance.Get(warehouseData.AllianceId);

            if (null != data)
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                // The acronym goes in parentheses and the translated building name follows with no
                // space. For acronym ABC, the title begins "(ABC)" and the name comes straight
                // after.
                builder.Append("(" + data.allianceAcronym + ")");
                builder.Append(Utils.XLAT(info.BuildName));
                result = builder.ToString();
            }
        }

        return result;
    }
}
