/*
 * An info dialog for an alliance portal or hero hall (Valhalla) tile, with title and text chosen
 * by tile type. The demolish button is enabled only for R4 or R5 members. Demolishing opens a
 * confirmation box. Confirming sends `takeBackAllianceBuilding` with the building's k, x and y
 * location and then closes the popup.
 */
using DB;
using I2.Loc;
using System.Collections;
using UI;
using UnityEngine;

public class AlliancePortalInfoPopup : UI.Popup
{
    //数据传输器
    public class Parameter : UI.Popup.PopupParameter
    {
        /// <summary>
        /// Defaults to the portal; the constructor always overwrites it.
        /// </summary>
        private TileType tileType = TileType.AlliancePortal;

        public Parameter(TileType type)
        {
            this.tileType = type;
        }

        public TileType TileType { get { return tileType; } }
    }

    public UIButton demolishBtn;
    public UILabel dlgTitle;
    public UILabel content;
    private TileType tileType;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // With no parameter the popup behaves as the portal dialog.
        if (orgParam == null)
        {
            tileType = TileType.AlliancePortal;
        }
        else
        {
            tileType = (orgParam as Parameter).TileType;
        }
        UpdateDemolishBtnState();
        UpdateStaticInfo();
    }

    void UpdateStaticInfo() {
        // Any type other than AlliancePortal gets the hero hall texts.
        this.dlgTitle.text = tileType == TileType.AlliancePortal ? Utils.XLAT("alliance_portal_uppercase_name") : Utils.XLAT("alliance_hero_hall_title");
        this.content.text = tileType == TileType.AlliancePortal ? Utils.XLAT("alliance_portal_description") : Utils.XLAT("alliance_hero_hall_description");
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnOkayBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnDemolishBtnPressed()
    {
        string building_id = string.Empty;
        // Only the two building types produce a name; for other types building_id stays empty and
        // no confirmation appears.
        switch (tileType)
        {
            case TileType.AlliancePortal:
                building_id = AllianceBuildUtils.GetAllianceBuildingName(tileType, DB.DBManager.inst.DB_AlliancePortal.GetAlliancePortalData().Location);
                break;
            case TileType.AllianceValhalla:
                building_id = AllianceBuildUtils.GetAllianceBuildingName(tileType, DB.DBManager.inst.DB_AllianceValhalla.GetMyValhallaData().Location);
                break;
        }
        if (string.IsNullOrEmpty(building_id))
            return;

        // The localized building name is inserted into the demolish message.
        string name = ScriptLocalization.Get(building_id, true);
        string message = string.Format(ScriptLocalization.Get("alliance_buildings_confirm_demolish_description", true), name);
        string title = ScriptLocalization.Get("alliance_buildings_confirm_placement_button", true);
        string cancel = ScriptLocalization.Get("id_uppercase_cancel", true);
        string confirm = ScriptLocalization.Get("id_uppercase_confirm", true);
        // `ConfirmDemolish` runs only when the confirm button is chosen.
        UIManager.inst.ShowConfirmationBox(title, message, cancel, confirm, ChooseConfirmationBox.ButtonState.Right, null, ConfirmDemolish);
    }

    void ConfirmDemolish()
    {
        Hashtable postData = new Hashtable();
        // Location is read again at confirm time; any other tile type sends nothing.
        switch (tileType)
        {
            case TileType.AlliancePortal:
                postData["k"] = DBManager.inst.DB_AlliancePortal.GetAlliancePortalData().Location.K;
                postData["x"] = DBManager.inst.DB_AlliancePortal.GetAlliancePortalData().Location.X;
                postData["y"] = DBManager.inst.DB_AlliancePortal.GetAlliancePortalData().Location.Y;
                MessageHub.inst.GetPortByAction("Map:takeBackAllianceBuilding").SendRequest(postData, null, true);
                break;
            case TileType.AllianceValhalla:
                postData["k"] = DBManager.inst.DB_AllianceValhalla.GetMyValhallaData().Location.K;
                postData["x"] = DBManager.inst.DB_AllianceValhalla.GetMyValhallaData().Location.X;
                postData["y"] = DBManager.inst.DB_AllianceValhalla.GetMyValhallaData().Location.Y;
                MessageHub.inst.GetPortByAction("Map:takeBackAllianceBuilding").SendRequest(postData, null, true);
                break;
        }
        // The popup closes whether or not a request was sent, without waiting for a reply.
        OnCloseBtnPressed();
    }

    void UpdateDemolishBtnState() {
        // Only R5 or R4 members may demolish.
        bool isAvailable = Utils.IsR5Member() || Utils.IsR4Member();
        this.demolishBtn.isEnabled = isAvailable;
    }
}
