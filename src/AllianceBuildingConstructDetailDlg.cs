/*
 * Shows a detail dialog for one alliance building on the PVP map, chosen by the coordinate and
 * tile type in its Parameter. On open it focuses the map on the tile and fills the info panel with
 * state, durability, troops and remaining job time. It also fills the slot container with
 * stationed marches, sets title and hint, and enables the demolish buttons by alliance and rank.
 * While open it listens to the database table for its tile type: an update at the same coordinate
 * redraws everything, a removal closes the dialog, and a per-second tick redraws only the info
 * panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class AllianceBuildingConstructDetailDlg : Dialog
{
    /// <summary>
    /// Arguments given when the dialog opens; cor, type and tileData are copied into the dialog's
    /// own fields in OnOpen.
    /// </summary>
    public class Parameter : DialogParameter
    {
        public Coordinate cor;
        public TileType type;
        public TileData tileData;
    }
    public AllianceBuildingConstructInfo info;
    public AllianceBuildingConstructSlotContainer container;
    public UILabel title;
    public UILabel hint;
    public UIWidget m_FocusTarget;
    public UIButton demolishBtn;
    public UIButton demolishBtn1;
    /// <summary>
    /// Set only in OnOpen. Every refresh and every event filter finds the building through this
    /// coordinate, so it must be set before UpdateUI and AddEventHandler run.
    /// </summary>
    private Coordinate allianceBuildingCoor;
    private TileType tileType;
    private TileData tileData;
    /// <summary>
    /// Set when Unity destroys the component, so a late UpdateUI call returns without touching
    /// destroyed widgets.
    /// </summary>
    private bool isDestroy;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        Parameter param = orgParam as Parameter;
        // If the parameter is missing or of another type, the fields keep whatever values they
        // already held.
        if (null != param)
        {
            this.allianceBuildingCoor = param.cor;
            this.tileType = param.type;
            this.tileData = param.tileData;
        }

        // The tile's k/x/y coordinate becomes a world position, and the map focuses it together
        // with the m_FocusTarget widget.
        Vector3 position = PVPMapData.MapData.ConvertTileKXYToWorldPosition(this.allianceBuildingCoor);
        PVPSystem.Instance.Map.FocusTile(position, m_FocusTarget);
        UIManager.inst.CloseKingdomTouchCircle();

        // The first draw happens before subscribing, so the dialog is filled even if no database
        // event or second tick ever arrives.
        UpdateUI();
        AddEventHandler();
    }

    private void OnDestroy()
    {
        this.isDestroy = true;
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        // Clear detaches the info panel's own second tick and empties the slots. AddEventHandler
        // picks its tables by tileType, so tileType must not change between open and close, or the
        // handlers on the first table stay attached.
        Clear();
        RemoveEventHandler();
    }

    public void OnCloseHandler()
    {
        // Also used by every removal handler, so deleting the shown building closes the dialog.
        UIManager.inst.CloseDlg();
    }

    void Clear()
    {
        this.info.Clear();
        this.container.Clear();
    }

    /// <summary>
    /// Full refresh in this order: info panel, march slots, title, hint, then button states. For a
    /// temple the info step switches which demolish button is visible before UpdateDemolishBtnState
    /// sets whether the buttons are enabled.
    /// </summary>
    void UpdateUI()
    {
        if (isDestroy)
        {
            return;
        }
        UpdateInfoData();
        UpdateItemsData();
        title.text = GetTitle();
        hint.text = GetHintByTileType(tileType);
        UpdateDemolishBtnState();
    }

    /// <summary>
    /// Fills the slot container with the marches stationed at the building and decides whether the
    /// player may add reinforcements. Reinforcing stays on only if the first stationed march (when
    /// there is one) and the building both belong to the player's alliance. For example, a first
    /// march from alliance 7 seen by a player in alliance 5 turns it off.
    /// </summary>
    void UpdateItemsData()
    {
        List<long> marchDataIds = AllianceBuildUtils.GetAllianceBuildingMarchData(tileType, allianceBuildingCoor);
        bool isReinforceable = true;
        if (marchDataIds.Count != 0)
        {
            MarchData marchData1 = DBManager.inst.DB_March.Get(marchDataIds[0]);
            // If the first march id has no record in the local march table, the slots are left as
            // they were for this refresh.
            if (null == marchData1)
            {
                return;
            }
            if (marchData1.ownerAllianceId != PlayerData.inst.allianceId)
            {
                isReinforceable = false;
            }
        }

        // The owning alliance is read from the data block that matches the tile's own type. For
        // any other type allianceId stays 0, which turns reinforcing off whenever the player's
        // alliance id is not 0.
        TileData tileData = PVPMapData.MapData.GetReferenceAt(allianceBuildingCoor);
        long allianceId = 0;
        if (tileData.TileType == TileType.AllianceWarehouse)
        {
            allianceId = tileData.WareHouseData.AllianceId;
        }
        else if (tileData.TileType == TileType.AllianceSuperMine)
        {
            allianceId = tileData.SuperMineData.AllianceId;
        }
        else if (tileData.TileType == TileType.AllianceHospital)
        {
            allianceId = tileData.HospitalData.AllianceID;
        }
        else if (tileData.TileType == TileType.AllianceValhalla)
        {
            allianceId = tileData.ValhallaData.AllianceID;
        }
        else if (tileData.TileType == TileType.AllianceTemple)
        {
            allianceId = tileData.TempleData.allianceId;
            // A temple carries both OwnerAllianceID and allianceId. When the player's alliance
            // matches neither, the method returns before the container is filled, so the slots
            // keep their previous content.
            if (tileData.TempleData.OwnerAllianceID != PlayerData.inst.allianceId)
            {
                if (tileData.TempleData.allianceId != PlayerData.inst.allianceId)
                {
                    return;
                }
            }
        }
        else if (tileData.TileType == TileType.AlliancePortal)
        {
            allianceId = tileData.PortalData.AllianceId;
        }


        if (allianceId != PlayerData.inst.allianceId)
        {
            isReinforceable = false;
        }

        container.SetData(this.tileData,false);
        container.SetData(marchDataIds, isReinforceable);
    }

    /// <summary>
    /// Builds three info lines (state text, current/full durability and current/max troops) plus
    /// the remaining job time, and hands them to the info panel. configId and buildingId come from
    /// the tile data block for tileType. If that block is null, an error is logged and both ids
    /// stay 0 for the durability lookup.
    /// </summary>
    void UpdateInfoData()
    {
        long configId = 0;
        long buildingId = 0;
        TileData tileData = PVPMapData.MapData.GetReferenceAt(allianceBuildingCoor);
        // {0} receives the tile type and {1} the coordinate in each error log below.
        string errorStr = "The tile type data of {0} is NULL, the coordinate is {1}.";
        if (null == tileData)
        {
            // With no tile at the coordinate, the panel keeps its previous contents.
            return;
        }

        switch (tileType)
        {
            case TileType.AllianceWarehouse:
                if (null == tileData.WareHouseData)
                {
                    D.error(errorStr, tileType.ToString(), this.allianceBuildingCoor.ToString());
                }
                else
                {
                    configId = tileData.WareHouseData.ConfigId;
                    buildingId = tileData.WareHouseData.WarehouseId;
                }
                break;
            case TileType.AllianceSuperMine:
                if (null == tileData.SuperMineData)
                {
                    D.error(errorStr, tileType.ToString(), this.allianceBuildingCoor.ToString());
                }
                else
                {
                    configId = tileData.SuperMineData.ConfigId;
                    buildingId = tileData.SuperMineData.SuperMineId;
                }
                break;
            case TileType.AlliancePortal:
                if (null == tileData.PortalData)
                {
                    D.error(errorStr, tileType.ToString(), this.allianceBuildingCoor.ToString());
                }
                else
                {
                    configId = tileData.PortalData.ConfigId;
                    buildingId = tileData.PortalData.PortalId;
                }
                break;
            case TileType.AllianceHospital:
                if (null == tileData.HospitalData)
                {
                    D.error(errorStr, tileType.ToString(), this.allianceBuildingCoor.ToString());
                }
                else
                {
                    configId = tileData.HospitalData.ConfigId;
                    buildingId = tileData.HospitalData.BuildingID;
                }
                break;
            case TileType.AllianceValhalla:
                if (null == tileData.ValhallaData)
                {
                    D.error(errorStr, tileType.ToString(), this.allianceBuildingCoor.ToString());
                }
                else
                {
                    configId = tileData.ValhallaData.ConfigId;
                    buildingId = tileData.ValhallaData.BuildingID;
                }
                break;
            case TileType.AllianceTemple:
                if (null == tileData.TempleData)
                {
                    D.error(errorStr, tileType.ToString(), this.allianceBuildingCoor.ToString());
                }
                else
                {
                    configId = tileData.TempleData.ConfigId;
                    buildingId = tileData.TempleData.templeId;
                    // For a temple the super-defend slot is shown and the second demolish button
                    // replaces the first. This runs on every call, including each second tick.
                    container.ShowSuperDefend();
                    demolishBtn.gameObject.SetActive(false);
                    demolishBtn1.gameObject.SetActive(true);
                }
                break;
        }

        string allianceBuildingStateString = AllianceBuildUtils.GetAllianceBuildingStateString(allianceBuildingCoor, tileType);
        // Example: a current durability of 350 and a full durability of 500 give the line
        // "350/500".
        string allianceBuildingDurabilityString = AllianceBuildUtils.CalcAllianceBuildingDurability(configId, buildingId).ToString() + "/" + AllianceBuildUtils.GetFullDurability(configId).ToString();
        // Same "current/max" form for troops, e.g. 12000 stationed of 20000 allowed gives
        // "12000/20000".
        string allianceBuildingCurrentTroopCount = AllianceBuildUtils.GetAllianceBuildingCurrentTroopCount(allianceBuildingCoor, tileType,false).ToString() + "/" + AllianceBuildUtils.GetAllianceBuildingMaxTroopCount(this.allianceBuildingCoor, tileType).ToString();
        AllianceBuildingConstructInfo.InfoData infoData = new AllianceBuildingConstructInfo.InfoData();
        infoData.content.Add(allianceBuildingStateString);
        infoData.content.Add(allianceBuildingDurabilityString);
        infoData.content.Add(allianceBuildingCurrentTroopCount);
        long remainTime = AllianceBuildUtils.GetBuildingJobRemainedTime(allianceBuildingCoor,tileType);
        // Only a positive remaining time shows the countdown; zero or a negative value hides the
        // time group.
        if (remainTime > 0)
        {
            infoData.showtime = true;
            infoData.remaintime = remainTime;
        }
        else
        {
            infoData.showtime = false;
        }
        if (null != info)
            info.SeedData(infoData);
    }

    /// <summary>
    /// Subscribes to the update and removal events of the one table that matches tileType, plus the
    /// oscillator's second tick. Any other tile type gets only the second tick.
    /// </summary>
    void AddEventHandler()
    {
        switch (tileType)
        {
            case TileType.AllianceWarehouse:
                DBManager.inst.DB_AllianceWarehouse.onDataUpdate += OnWareHouseUpdated;
                DBManager.inst.DB_AllianceWarehouse.onDataRemove += OnWareHouseRemoved;
                break;
            case TileType.AllianceSuperMine:
                DBManager.inst.DB_AllianceSuperMine.onDataUpdate += this.OnSuperMineUpdated;
                DBManager.inst.DB_AllianceSuperMine.onDataRemove += this.OnSuperMineRemoved;
                break;
            case TileType.AlliancePortal:
                DBManager.inst.DB_AlliancePortal.onDataUpdate += this.OnPortalUpdated;
                DBManager.inst.DB_AlliancePortal.onDataRemove += this.OnPortalRemoved;
                break;
            case TileType.AllianceHospital:
                DBManager.inst.DB_AllianceHospital.onDataUpdate += this.OnHospitalUpdated;
                DBManager.inst.DB_AllianceHospital.onDataRemove += this.OnHospitalRemoved;
                break;
            case TileType.AllianceTemple:
                DBManager.inst.DB_AllianceTemple.onDataUpdate += this.OnTempleUpdated;
                DBManager.inst.DB_AllianceTemple.onDataRemoved += this.OnTempleRemoved;
                break;
            case TileType.AllianceValhalla:
                DBManager.inst.DB_AllianceValhalla.OnDataUpdate += this.OnValhallaDataUpdated;
                DBManager.inst.DB_AllianceValhalla.OnDataRemove += this.OnValhallaDataRemoved;
                break;
            default:
                break;
        }
        // Each second only the info panel is rebuilt. Durability, troop counts and time keep
        // moving, while slots, title and buttons wait for a database update.
        Oscillator.Instance.secondEvent += Process;
    }

    void RemoveEventHandler()
    {
        switch (tileType)
        {
            case TileType.AllianceWarehouse:
                DBManager.inst.DB_AllianceWarehouse.onDataUpdate -= OnWareHouseUpdated;
                DBManager.inst.DB_AllianceWarehouse.onDataRemove -= OnWareHouseRemoved;
                break;
            case TileType.AllianceSuperMine:
                DBManager.inst.DB_AllianceSuperMine.onDataUpdate -= this.OnSuperMineUpdated;
                DBManager.inst.DB_AllianceSuperMine.onDataRemove -= this.OnSuperMineRemoved;
                break;
            case TileType.AlliancePortal:
                DBManager.inst.DB_AlliancePortal.onDataUpdate -= this.OnPortalUpdated;
                DBManager.inst.DB_AlliancePortal.onDataRemove -= this.OnPortalRemoved;
                break;
            case TileType.AllianceHospital:
                DBManager.inst.DB_AllianceHospital.onDataUpdate -= this.OnHospitalUpdated;
                DBManager.inst.DB_AllianceHospital.onDataRemove -= this.OnHospitalRemoved;
                break;
            case TileType.AllianceValhalla:
                DBManager.inst.DB_AllianceValhalla.OnDataUpdate -= this.OnValhallaDataUpdated;
                DBManager.inst.DB_AllianceValhalla.OnDataRemove -= this.OnValhallaDataRemoved;
                break;
            case TileType.AllianceTemple:
                DBManager.inst.DB_AllianceTemple.onDataUpdate -= this.OnTempleUpdated;
                DBManager.inst.DB_AllianceTemple.onDataRemoved -= this.OnTempleRemoved;
                break;
            default:
                break;
        }
        // Unsubscribing from the oscillator is guarded by IsAvailable, so closing still works when
        // no oscillator instance is available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= Process;
        }
    }

    void Process(int time)
    {
        UpdateInfoData();
    }

    /// <summary>
    /// Each handler pair below filters by location, so events for other buildings of the same type
    /// are ignored. A matching removal closes the dialog, and a matching update redraws it.
    /// </summary>
    void OnWareHouseRemoved(AllianceWareHouseData obj)
    {
        if (this.allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnWareHouseUpdated(AllianceWareHouseData obj)
    {
        if (this.allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    void OnSuperMineRemoved(AllianceSuperMineData obj)
    {
        if (this.allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnSuperMineUpdated(AllianceSuperMineData obj)
    {
        if (this.allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    void OnPortalRemoved(AlliancePortalData obj)
    {
        if (this.allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnPortalUpdated(AlliancePortalData obj)
    {
        if (this.allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    void OnHospitalRemoved(AllianceHospitalData obj)
    {
        if (this.allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnHospitalUpdated(AllianceHospitalData obj)
    {
        if (this.allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    void OnValhallaDataRemoved(AllianceValhallaData obj)
    {
        if (this.allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnValhallaDataUpdated(AllianceValhallaData obj)
    {
        if (this.allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    void OnTempleRemoved(AllianceTempleData obj)
    {
        if (this.allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnTempleUpdated(AllianceTempleData obj)
    {
        if (this.allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    /// <summary>
    /// Picks the localized hint for the building type. A temple whose allianceId is not the
    /// player's alliance gets the demolish tip instead of the construction-speed tip. Any other
    /// type looks up an empty key.
    /// </summary>
    string GetHintByTileType(TileType tileType)
    {
        string res = "";
        string key = "";
        switch (tileType)
        {
            case TileType.AllianceWarehouse:
                key = "alliance_city_storage_brief_description";
                break;
            case TileType.AllianceSuperMine:
                key = "alliance_resource_building_gather_speed_tip";
                break;
            case TileType.AlliancePortal:
                key = "alliance_fort_troop_construction_speed_tip";
                break;
            case TileType.AllianceHospital:
                key = "alliance_hospital_lose_troops_tip";
                break;
            case TileType.AllianceValhalla:
                key = "alliance_valhalla_troops_tip";
                break;
            case TileType.AllianceTemple:
                TileData tileData = PVPMapData.MapData.GetReferenceAt(allianceBuildingCoor);
                if (tileData.TempleData.allianceId != PlayerData.inst.allianceId)
                {
                    res = ScriptLocalization.Get("alliance_fort_troop_demolish_tip", true);
                    return res;
                }
                key = "alliance_fort_troop_construction_speed_tip";
                break;
            default:
                key = string.Empty;
                break;
        }
        res = ScriptLocalization.Get(key, true);
        return res;
    }

    /// <summary>
    /// When IsAllianceCurrentJoined(0) is true, an extra confirmation box appears first and
    /// Demolish runs only from its confirm button; otherwise Demolish runs directly. Either way,
    /// ConfirmDemolish still waits behind one more confirmation.
    /// </summary>
    public void OnDemolishBtnClicked()
    {
        if (AllianceWarPayload.Instance.IsAllianceCurrentJoined(0))
        {
            string title = ScriptLocalization.Get("alliance_buildings_confirm_placement_button", true);
            string content = ScriptLocalization.Get("alliance_war_demolish_confirm_description", true);
            string yes = ScriptLocalization.Get("id_uppercase_confirm", true);
            string no = ScriptLocalization.Get("id_uppercase_cancel", true);
            UIManager.inst.ShowConfirmationBox(title, content, yes, no, ChooseConfirmationBox.ButtonState.Two, Demolish);
        }
        else
        {
            Demolish();
        }
    }

    /// <summary>
    /// Builds and shows the final confirmation. While SuperDefendPayload reports time left, the
    /// text becomes a warning naming the owner of the first stationed march that is a super-defend
    /// march and has a local record. If no such march is found, the owner name is empty.
    /// </summary>
    private void Demolish()
    {
        string key = AllianceBuildUtils.GetAllianceBuildingName(tileType, allianceBuildingCoor);
        string name = ScriptLocalization.Get(key, true);
        string desc = string.Format(ScriptLocalization.Get("alliance_buildings_confirm_demolish_description", true), name);
        string title = ScriptLocalization.Get("alliance_buildings_confirm_placement_button", true);
        if (SuperDefendPayload.Instance.LeftTime > 0)
        {
            List<long> marchIds = AllianceBuildUtils.GetAllianceBuildingMarchData(tileType, allianceBuildingCoor);
            string ownerName = string.Empty;
            for (int i = 0; i < marchIds.Count; i++)
            {
                if (SuperDefendPayload.Instance.IsSuperDefendMarch(marchIds[i]))
                {
                    MarchData marchData = DBManager.inst.DB_March.Get(marchIds[i]);
                    if (marchData != null)
                    {
                        ownerName = marchData.ownerUserName;
                        break;
                    }
                }
            }
            // The warning text takes its parameters by the string keys "0" for the owner and "1"
            // for the building name.
            Dictionary<string, string> para = new Dictionary<string, string>();
            para.Add("0", ownerName);
            para.Add("1", name);
            desc = ScriptLocalization.GetWithPara("march_mega_defense_demolish_warning_description", para);
        }

        string yes = ScriptLocalization.Get("id_uppercase_confirm", true);
        string no = ScriptLocalization.Get("id_uppercase_cancel", true);
        UIManager.inst.ShowConfirmationBox(title, desc, yes, no, ChooseConfirmationBox.ButtonState.Two, ConfirmDemolish);
    }

    /// <summary>
    /// Title is "(acronym)" followed by the building name, with no prefix if the owning team is
    /// not in the local DB.
    /// </summary>
    string GetTitle()
    {
        TileData tileData = PVPMapData.MapData.GetReferenceAt(allianceBuildingCoor);
        AllianceData allianceData = DBManager.inst.DB_Alliance.Get(tileData.AllianceID);
        StringBuilder stringBuilder = new StringBuilder();
        if (null != allianceData)
        {
            stringBuilder.Append("(" + allianceData.allianceAcronym + ")");
        }
        // GetAllianceBuildingName already gives the localized name.
        string key = AllianceBuildUtils.GetAllianceBuildingName(tileType, allianceBuildingCoor);
        stringBuilder.Append(key);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Enables both demolish buttons only when the building belongs to the player's alliance and
    /// the player's rank allows it. The owner comes from the map's currently selected tile, not
    /// from allianceBuildingCoor.
    /// </summary>
    void UpdateDemolishBtnState()
    {
        TileData tdata = PVPSystem.Instance.Map.SelectedTile;
        long allianceId = 0;
        if (tdata.TileType == TileType.AllianceWarehouse)
        {
            allianceId = tdata.WareHouseData.AllianceId;
        }
        else if (tdata.TileType == TileType.AllianceSuperMine)
        {
            allianceId = tdata.SuperMineData.AllianceId;
        }
        else if (tdata.TileType == TileType.AllianceHospital)
        {
            allianceId = tdata.HospitalData.AllianceID;
        }
        else if (tdata.TileType == TileType.AllianceValhalla)
        {
            allianceId = tdata.ValhallaData.AllianceID;
        }
        else if (tdata.TileType == TileType.AllianceTemple)
        {
            allianceId = tdata.TempleData.allianceId;
        }
        else if (tdata.TileType == TileType.AlliancePortal)
        {
            allianceId = tdata.PortalData.AllianceId;
        }

        AllianceData mine = PlayerData.inst.allianceData;
        // A player with no alliance data, or in a different alliance, gets both buttons disabled.
        if (null == mine || allianceId != mine.allianceId)
        {
            demolishBtn.isEnabled = false;
            demolishBtn1.isEnabled = false;
            return;
        }

        bool validState = false;
        // Warehouse, super mine, portal and temple accept R5 or R4; hospital and Valhalla accept
        // R5 only; any other type leaves both buttons disabled.
        switch (tileType)
        {
            case TileType.AllianceWarehouse:
            case TileType.AllianceSuperMine:
            case TileType.AlliancePortal:
            case TileType.AllianceTemple:
                validState = (Utils.IsR5Member() || Utils.IsR4Member());
                break;
            case TileType.AllianceHospital:
            case TileType.AllianceValhalla:
                validState = Utils.IsR5Member();
                break;
            default:
                break;
        }
        demolishBtn.isEnabled = validState;
        demolishBtn1.isEnabled = validState;
    }

    /// <summary>
    /// Sends the building's k, x and y to the temple takeback action for temples and to the general
    /// building takeback action for every other type, with no response callback. The dialog then
    /// closes without waiting for the server.
    /// </summary>
    void ConfirmDemolish()
    {
        Hashtable postData = new Hashtable();
        postData["k"] = allianceBuildingCoor.K;
        postData["x"] = allianceBuildingCoor.X;
        postData["y"] = allianceBuildingCoor.Y;
        switch (tileType)
        {
            case TileType.AllianceTemple:
                {
                    MessageHub.inst.GetPortByAction("Map:takeBackAllianceTemple").SendRequest(postData, null);
                }
                break;
            default:
                {
                    MessageHub.inst.GetPortByAction("Map:takeBackAllianceBuilding").SendRequest(postData, null);
                }
                break;
        }
        
        OnCloseButtonPress();
    }
}
