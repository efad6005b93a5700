/*
 * Shows the detail panel for one alliance-war building tile and keeps it live while open. OnOpen
 * stores the coordinate and tile data, focuses the map on the tile, fills the UI, may show a
 * one-time ore hint popup, and then subscribes to data events. UpdateUI refreshes the ore and
 * troop info block, the march slot list, the retake and rally buttons, the title and the hint.
 * Building and march events call UpdateUI, or close the dialog when the building at this
 * coordinate is removed. A per-second tick refreshes only the info block. OnClose clears the
 * widgets and unsubscribes using the same tile type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DB;
using UI;
using I2.Loc;
using UnityEngine;
using UnityEngine.EventSystems;

public class AllianceWarBuildingDetailDlg : Dialog
{
    public class Parameter : Dialog.DialogParameter
    {
        public Coordinate cor;
        public TileData tileData;
    }
    public AllianceBuildingConstructInfo info;
    public AllianceBuildingConstructSlotContainer container;
    public UILabel title;
    public UILabel hint;
    public UILabel troopHint;
    public UIWidget m_FocusTarget;
    public UIButton buttonRetake;
    public UIButton buttonRally;
    public UILabel labelAcSupperDefend;
    public UILabel labelAcOwnerLootOre;

    /// <summary>
    /// Set once in OnOpen. Every event handler compares incoming data against this coordinate
    /// before reacting.
    /// </summary>
    private Coordinate _allianceBuildingCoor;
    /// <summary>
    /// Chooses which building database events are subscribed. RemoveEventHandler must see the same
    /// value that AddEventHandler saw, or the handlers stay attached.
    /// </summary>
    private TileType _tileType;
    private TileData _tileData;
    /// <summary>
    /// Robbing settings are reread from game config on every info refresh, and only when the
    /// remaining ore exceeds the protected amount.
    /// </summary>
    private double _robbingRate = 0;
    private double _miniRate = 0;
    private long _robbingFrequency = 0;
    private string _robbingFrequencyStr;
    /// <summary>
    /// Set by Unity's OnDestroy so that UpdateUI ignores event callbacks that arrive after this
    /// object is destroyed.
    /// </summary>
    private bool isDestroy = false;
    /// <summary>
    /// Reused buffer holding the protected ore amount under key "0" for the localized guard-status
    /// text. It is cleared before each refill, so repeated refreshes never hit a duplicate-key
    /// exception from Add.
    /// </summary>
    private Dictionary<string, string> _keyParam = new Dictionary<string, string>();
    /// <summary>
    /// Holds the occupier's looted ore under key "0" for the plunder-progress text. It stays empty
    /// for tile types other than fortress and temple.
    /// </summary>
    private Dictionary<string, string> _lootOreKeyParam = new Dictionary<string, string>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter p = orgParam as Parameter;
        if (p != null)
        {
            _allianceBuildingCoor = p.cor;
            _tileData = p.tileData;
            if (_tileData != null)
                _tileType = _tileData.TileType;
        }
        // If no Parameter was passed, the coordinate keeps its default value and the map focuses
        // on that position.
        Vector3 position = PVPMapData.MapData.ConvertTileKXYToWorldPosition(_allianceBuildingCoor);
        PVPSystem.Instance.Map.FocusTile(position, m_FocusTarget, 0f);
        UIManager.inst.CloseKingdomTouchCircle();
        // UpdateUI runs before AddEventHandler, so the first fill happens before any database or
        // tick event can call back into the dialog.
        UpdateUI();
		CheckShowConfirm();
        AddEventHandler();
    }

    void OnDestroy()
    {
        isDestroy = true;
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        // Clear runs before RemoveEventHandler, so an event can still arrive between the two
        // steps; UpdateUI would then refill the widgets.
        Clear();
        RemoveEventHandler();
    }

    public void OnCloseHandler()
    {
        UIManager.inst.CloseDlg();
    }

    void Clear()
    {
        info.Clear();
        container.Clear();
    }

	/// <summary>
	/// Opens the explanatory popup when the payload reports that the hint is due for this alliance
	/// and building config. Null tile data skips it.
	/// </summary>
	void CheckShowConfirm()
	{
		if (_tileData == null)
			return;
		
		long buildConfigId = AllianceBuildUtils.GetBuildingConfigId(_tileData);
		if (AllianceWarPayload.Instance.IsOreInfoHintShow(_tileData.AllianceID, buildConfigId))
		{
			AllianceWarBuildingConfirmPopup.Parameter p = new AllianceWarBuildingConfirmPopup.Parameter();
			p.tileData = _tileData;

			p.DescriptionText = ScriptLocalization.Get("alliance_warfare_mines_space_hint", true);
			p.ConfirmText = ScriptLocalization.Get("id_okay", true);
			p.TexturePath = "Texture/GUI_Textures/tutorial_alliance_war";
			// Recomputes the config id from _tileData when the callback runs. The "don't remind"
			// choice is then stored per alliance and building config pair.
			p.OnNoRemindCallback = () =>
			{
				AllianceWarPayload.Instance.SetNoOreInfoHint(_tileData.AllianceID, AllianceBuildUtils.GetBuildingConfigId(_tileData));
			};
			UIManager.inst.OpenPopup("AllianceWar/AllianceWarBuildingConfirmPopup", p);
		}
	}

    /// <summary>
    /// Refreshes every part of the dialog. It is the common target of the building and march update
    /// events.
    /// </summary>
    void UpdateUI()
    {
        if (isDestroy)
        {
            return;
        }
        UpdateInfoData();
        UpdateItemsData();
        UpdateButtonState();
        title.text = GetTitle();
        hint.text = GetHint();

        labelAcSupperDefend.text = string.Format("({0})", Utils.XLAT("alliance_warfare_mega_defense_in_progress_name"));
        GameObject labelAcSupperDefendGo = labelAcSupperDefend.gameObject;
        // The super-defense label shows only when the tile has AcSuperDefend above zero. It also
        // needs the player's alliance to own the tile or have no troop there per
        // IsSomeAllianceTroop. It hides when another alliance owns the tile and
        // IsSomeAllianceTroop holds for that owner.
        NGUITools.SetActive(labelAcSupperDefendGo,
            _tileData != null &&
            _tileData.AcSuperDefend > 0 &&
            (_tileData.AllianceID == PlayerData.inst.allianceId ||
            !AllianceBuildUtils.IsSomeAllianceTroop(_tileData, PlayerData.inst.allianceId)) &&
            !(_tileData.AllianceID != PlayerData.inst.allianceId &&
            AllianceBuildUtils.IsSomeAllianceTroop(_tileData, _tileData.AllianceID)));
    }

    /// <summary>
    /// Both buttons start hidden each refresh. They show only when the building belongs to the
    /// player's alliance and the first march in its march list is owned by a different alliance.
    /// </summary>
    void UpdateButtonState()
    {
        buttonRetake.gameObject.SetActive(false);
        buttonRally.gameObject.SetActive(false);
        if (_tileData.BuildingAllianceID == PlayerData.inst.allianceId)
        {
            List<long> acMarchList = AllianceBuildUtils.GetAllianceBuildingAcMarchData(_tileType, _allianceBuildingCoor);
            if (acMarchList.Count != 0)
            {
                MarchData data = DBManager.inst.DB_March.Get(acMarchList[0]);
                // An unknown march id leaves both buttons hidden.
                if (data == null)
                    return;
                if (data.ownerAllianceId != PlayerData.inst.allianceId)
                {
                    buttonRetake.gameObject.SetActive(true);
                    buttonRally.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Fills the slot container with the tile and its march list. canRemove becomes false when the
    /// first march belongs to another alliance, or when the building's owner alliance differs from
    /// the player's.
    /// </summary>
    void UpdateItemsData()
    {
        List<long> acMarchList = AllianceBuildUtils.GetAllianceBuildingAcMarchData(_tileType, _allianceBuildingCoor);
        bool canRemove = true;
		if (acMarchList.Count != 0)
        {
            MarchData data = DBManager.inst.DB_March.Get(acMarchList[0]);
            // A missing march record aborts the whole update, so the container keeps its previous
            // contents.
            if (data == null)
                return;
            if (data.ownerAllianceId != PlayerData.inst.allianceId)
                canRemove = false;
        }

        TileData ownerTileData = PVPMapData.MapData.GetReferenceAt(_allianceBuildingCoor);
        long onwerAllianceId = 0;
        // The owner id is read from each building type's own data block. A type not listed leaves
        // it at 0, so canRemove is false unless the player's alliance id is also 0.
        if (ownerTileData.TileType == TileType.AllianceFortress)
        {
            onwerAllianceId = ownerTileData.FortressData.allianceId;
        }
        else if (ownerTileData.TileType == TileType.AllianceWarehouse)
        {
            onwerAllianceId = ownerTileData.WareHouseData.AllianceId;
        }
        else if (ownerTileData.TileType == TileType.AllianceSuperMine)
        {
            onwerAllianceId = ownerTileData.SuperMineData.AllianceId;
        }
        else if (ownerTileData.TileType == TileType.AllianceHospital)
        {
            onwerAllianceId = ownerTileData.HospitalData.AllianceID;
        }
        else if (ownerTileData.TileType == TileType.AllianceValhalla)
        {
            onwerAllianceId = ownerTileData.ValhallaData.AllianceID;
        }
        else if(ownerTileData.TileType == TileType.AllianceTemple)
        {
        	onwerAllianceId = ownerTileData.TempleData.allianceId;
        }
        else if(ownerTileData.TileType == TileType.AlliancePortal)
        {
        	onwerAllianceId = ownerTileData.PortalData.AllianceId;
        }
        if (onwerAllianceId != PlayerData.inst.allianceId)
            canRemove = false;

        // Hides the marches entirely when the player's alliance neither owns the tile nor has a
        // troop there per IsSomeAllianceTroop.
        if (ownerTileData.AllianceID != PlayerData.inst.allianceId && !AllianceBuildUtils.IsSomeAllianceTroop(ownerTileData, PlayerData.inst.allianceId))
            acMarchList.Clear();

        // The tile data is set first and the march list second, with canRemove applying to the
        // march slots.
        container.SetData(_tileData, true);
        container.SetData(acMarchList, canRemove);
    }

    /// <summary>
    /// Builds the three info lines: remaining ore, guard status, and troop count. It also sets the
    /// troop hint and the plunder label. The per-second tick calls it on its own.
    /// </summary>
    void UpdateInfoData()
    {
        long resourceConfigId = 0;
        long resourceId = 0;
        TileData td = PVPMapData.MapData.GetReferenceAt(_allianceBuildingCoor);
        string errorString = "The tile type data of {0} is NULL, the coordinate is {1}.";
        // No map tile at the coordinate leaves every info label unchanged.
        if (td == null)
            return;
        // Picks the building's config id for the protected-ore lookup. If a type's data block is
        // null, the error is logged and the config id stays 0 for the lookups below.
        switch (_tileType)
        {
            case TileType.AllianceFortress:
                if (td.FortressData == null)
                {
                    D.error(errorString, _tileType.ToString(), _allianceBuildingCoor.ToString());
                    break;
                }
                resourceConfigId = td.FortressData.ConfigId;
                resourceId = td.FortressData.fortressId;
                // Only fortress and temple tiles turn on the container's super-defense display.
                container.ShowSuperDefend();
                break;
            case TileType.AllianceWarehouse:
                if (td.WareHouseData == null)
                {
                    D.error(errorString, _tileType.ToString(), _allianceBuildingCoor.ToString());
                    break;
                }
                resourceConfigId = td.WareHouseData.ConfigId;
                resourceId = td.WareHouseData.WarehouseId;
                break;
            case TileType.AllianceSuperMine:
                if (td.SuperMineData == null)
                {
                    D.error(errorString, _tileType.ToString(), _allianceBuildingCoor.ToString());
                    break;
                }
                resourceConfigId = td.SuperMineData.ConfigId;
                resourceId = td.SuperMineData.SuperMineId;
                break;
            case TileType.AlliancePortal:
            if (td.PortalData == null)
                {
                    D.error(errorString, _tileType.ToString(), _allianceBuildingCoor.ToString());
                    break;
                }
                resourceConfigId = td.PortalData.ConfigId;
                resourceId = td.PortalData.PortalId;
                break;
            case TileType.AllianceHospital:
                if (td.HospitalData == null)
                {
                    D.error(errorString, _tileType.ToString(), _allianceBuildingCoor.ToString());
                    break;
                }
                resourceConfigId = td.HospitalData.ConfigId;
                resourceId = td.HospitalData.BuildingID;
                break;
            case TileType.AllianceValhalla:
                if (td.ValhallaData == null)
                {
                    D.error(errorString, _tileType.ToString(), _allianceBuildingCoor.ToString());
                    break;
                }
                resourceConfigId = td.ValhallaData.ConfigId;
                resourceId = td.ValhallaData.BuildingID;
                break;
            case TileType.AllianceTemple:
                if (td.TempleData == null)
                {
                    D.error(errorString, _tileType.ToString(), _allianceBuildingCoor.ToString());
                    break;
                }
                resourceConfigId = td.TempleData.ConfigId;
                resourceId = td.TempleData.templeId;
                container.ShowSuperDefend();
                break;
            default:
                break;
        }

        // recommandOreNum is the protected amount. If the remaining ore is not above it, the first
        // line shows the protected amount plus a "protected limit" suffix. For example, protected
        // 5000 and remaining 3000 gives "5000" followed by that suffix.
        long recommandOreNum = AllianceBuildUtils.GetAllianceBuildingProtectedOreAmount(resourceConfigId);
        long leftOreNum = AllianceBuildUtils.GetAllianceBuildingLeftOreAmount(_tileData);
        _keyParam.Clear();
        _keyParam.Add("0", recommandOreNum.ToString());
        string leftContent = string.Empty;
        string robContent = string.Empty;
        if (leftOreNum > recommandOreNum)
        {
            string strName = "alliance_warfare_ore_robbing_rate";
            // While the peakedness battle is open, the robbing rate comes from a separate config
            // key.
            if(ActivityManager.Intance.PeakednessBattle.IsOpend)
            {
                strName = "anniversary_2_alliance_warfare_ore_robbing_rate";
            }
            _robbingRate = ConfigManager.inst.DB_GameConfig.GetDoubleValue(strName, 0);
            _miniRate = ConfigManager.inst.DB_GameConfig.GetDoubleValue("alliance_warfare_ore_rate_min", 0);
            _robbingFrequency = ConfigManager.inst.DB_GameConfig.GetLongValue("alliance_warfare_ore_robbing_frequency", 0);
            _robbingFrequencyStr = string.Format("{0}S", _robbingFrequency);

            long leftAmount = AllianceBuildUtils.GetAllianceBuildingLeftOreAmount(_tileData);
            long recommandAmount = AllianceBuildUtils.GetAllianceBuildingRecommandOreAmount(_tileData);
            // Example: 10000 ore remaining at a rate of 0.01 gives 100. With a recommended amount
            // of 5000, the ratio is 2.0; if that is at or below the minimum rate, the amount is
            // forced to 0. With a frequency of 60, the suffix reads "(-100/60S)".
            long amount = (long)(leftAmount * _robbingRate);
            if (leftAmount / (double) recommandAmount <= _miniRate)
            	amount = 0;
            string deltaStr = string.Format("(-{0}/{1})", amount, _robbingFrequencyStr);
            // The loss suffix is appended only when IsSomeAllianceTroop holds for id 0 and does
            // not hold for the building's own alliance.
            if (AllianceBuildUtils.IsSomeAllianceTroop(_tileData, 0) && !AllianceBuildUtils.IsSomeAllianceTroop(_tileData, _tileData.BuildingAllianceID))
            {
                leftContent = string.Format("{0}{1}", leftOreNum.ToString(), deltaStr);
            }
            else
            {
                leftContent = leftOreNum.ToString();
            }
        }
        else
        {
            leftContent = recommandOreNum.ToString() + Utils.XLAT("alliance_war_protected_limit_name");
        }
        leftContent = Utils.XLAT("alliance_war_emaining_mines_name") + leftContent;
        string guardContent = ScriptLocalization.GetWithPara("alliance_war_protected_status", _keyParam, true);
		string fortressContent = string.Empty;
		// The third line is "current/max" troops for fortresses and temples, and empty for every
		// other type, so the info block always gets three entries.
		if (_tileType == TileType.AllianceFortress)
		{
			fortressContent = AllianceBuildUtils.GetCurrentAcTroopCount(_tileData.FortressData).ToString() + "/" + AllianceBuildUtils.GetMaxTroopCount(_tileData.FortressData).ToString();
		}
		else if (_tileType == TileType.AllianceTemple)
		{
			fortressContent = AllianceBuildUtils.GetAllianceBuildingCurrentTroopCount(_allianceBuildingCoor, _tileType, true).ToString() + "/" + AllianceBuildUtils.GetAllianceBuildingMaxTroopCount(_allianceBuildingCoor, _tileType).ToString();
		}
        AllianceBuildingConstructInfo.InfoData infoData = new AllianceBuildingConstructInfo.InfoData();
        infoData.content.Add(leftContent);
        infoData.content.Add(guardContent);
		infoData.content.Add(fortressContent);
        infoData.showtime = false;
        if (info != null)
        {
            info.SeedData(infoData);
        }

        // The header reads "defending" when the owning alliance has troops there, whether that is
        // the player's alliance or another one. In every other case it reads "attacking".
        if (td.AllianceID == PlayerData.inst.allianceId && AllianceBuildUtils.IsSomeAllianceTroop(td, PlayerData.inst.allianceId))
        {
            troopHint.text = Utils.XLAT("alliance_war_defending_troops_name");
        }
        else if (td.AllianceID != PlayerData.inst.allianceId && AllianceBuildUtils.IsSomeAllianceTroop(td, td.AllianceID))
        {
            troopHint.text = Utils.XLAT("alliance_war_defending_troops_name");
        }
        else
        {
            troopHint.text = Utils.XLAT("alliance_war_attacking_troops_name");
        }

        // Plunder progress shows only when another alliance owns the tile and the player's
        // alliance has troops there; otherwise the label is blanked.
        if (td.AllianceID != PlayerData.inst.allianceId &&
            AllianceBuildUtils.IsSomeAllianceTroop(td, PlayerData.inst.allianceId))
        {
            _lootOreKeyParam.Clear();
            if (td.TileType == TileType.AllianceFortress &&
                td.FortressData != null)
            {
                _lootOreKeyParam.Add("0", td.FortressData.AcOwnerLootOre.ToString());
            }
            else if (td.TileType == TileType.AllianceTemple &&
                td.TempleData != null)
            {
                _lootOreKeyParam.Add("0", td.TempleData.AcOwnerLootOre.ToString());
            }
            labelAcOwnerLootOre.text = ScriptLocalization.GetWithPara("alliance_warfare_plunder_process", _lootOreKeyParam, true);
        }
        else
        {
            labelAcOwnerLootOre.text = string.Empty;
        }
    }

    /// <summary>
    /// Each building type has its own database, so only the events for this tile's type are
    /// subscribed. March events and the per-second tick are subscribed for every type.
    /// </summary>
    void AddEventHandler()
    {
        switch (_tileType)
        {
            case TileType.AllianceFortress:
                DBManager.inst.DB_AllianceFortress.onDataUpdate += OnFortressUpdated;
                DBManager.inst.DB_AllianceFortress.onDataRemoved += OnFortressRemoved;
                break;
            case TileType.AllianceWarehouse:
                DBManager.inst.DB_AllianceWarehouse.onDataUpdate += OnWareHouseUpdated;
                DBManager.inst.DB_AllianceWarehouse.onDataRemove += OnWareHouseRemoved;
                break;
            case TileType.AllianceSuperMine:
                DBManager.inst.DB_AllianceSuperMine.onDataUpdate += OnSuperMineUpdated;
                DBManager.inst.DB_AllianceSuperMine.onDataRemove += OnSuperMineRemoved;
                break;
            case TileType.AlliancePortal:
                DBManager.inst.DB_AlliancePortal.onDataUpdate += OnPortalUpdated;
                DBManager.inst.DB_AlliancePortal.onDataRemove += OnPortalRemoved;
                break;
            case TileType.AllianceHospital:
                DBManager.inst.DB_AllianceHospital.onDataUpdate += OnHospitalUpdated;
                DBManager.inst.DB_AllianceHospital.onDataRemove += OnHospitalRemoved;
                break;
            case TileType.AllianceTemple:
                DBManager.inst.DB_AllianceTemple.onDataUpdate += OnTempleUpdated;
                DBManager.inst.DB_AllianceTemple.onDataRemoved += OnTempleRemoved;
                break;
            case TileType.AllianceValhalla:
                DBManager.inst.DB_AllianceValhalla.OnDataUpdate += OnValhallaDataUpdated;
                DBManager.inst.DB_AllianceValhalla.OnDataRemove += OnValhallaDataRemoved;
                break;
            default:
                break;
        }
        // March events carry no coordinate, so any march change triggers a full refresh.
        DBManager.inst.DB_March.onDataUpdate += OnMarchDataUpdated;
        DBManager.inst.DB_March.onDataRemoved += OnMarchDataRemoved;

        Oscillator.Instance.secondEvent += Process;
    }

    void RemoveEventHandler()
    {
        switch (_tileType)
        {
            case TileType.AllianceFortress:
                DBManager.inst.DB_AllianceFortress.onDataUpdate -= OnFortressUpdated;
                DBManager.inst.DB_AllianceFortress.onDataRemoved -= OnFortressRemoved;
                break;
            case TileType.AllianceWarehouse:
                DBManager.inst.DB_AllianceWarehouse.onDataUpdate -= OnWareHouseUpdated;
                DBManager.inst.DB_AllianceWarehouse.onDataRemove -= OnWareHouseRemoved;
                break;
            case TileType.AllianceSuperMine:
                DBManager.inst.DB_AllianceSuperMine.onDataUpdate -= OnSuperMineUpdated;
                DBManager.inst.DB_AllianceSuperMine.onDataRemove -= OnSuperMineRemoved;
                break;
            case TileType.AlliancePortal:
                DBManager.inst.DB_AlliancePortal.onDataUpdate -= OnPortalUpdated;
                DBManager.inst.DB_AlliancePortal.onDataRemove -= OnPortalRemoved;
                break;
            case TileType.AllianceHospital:
                DBManager.inst.DB_AllianceHospital.onDataUpdate -= OnHospitalUpdated;
                DBManager.inst.DB_AllianceHospital.onDataRemove -= OnHospitalRemoved;
                break;
            case TileType.AllianceValhalla:
                DBManager.inst.DB_AllianceValhalla.OnDataUpdate -= OnValhallaDataUpdated;
                DBManager.inst.DB_AllianceValhalla.OnDataRemove -= OnValhallaDataRemoved;
                break;
            case TileType.AllianceTemple:
                DBManager.inst.DB_AllianceTemple.onDataUpdate -= OnTempleUpdated;
                DBManager.inst.DB_AllianceTemple.onDataRemoved -= OnTempleRemoved;
                break;
            default:
                break;
        }
        DBManager.inst.DB_March.onDataUpdate -= OnMarchDataUpdated;
        DBManager.inst.DB_March.onDataRemoved -= OnMarchDataRemoved;

        // The Oscillator singleton may no longer exist during shutdown, so it is checked before
        // unsubscribing.
        if (Oscillator.IsAvailable)
            Oscillator.Instance.secondEvent -= Process;
    }

    /// <summary>
    /// Runs every second. When the payload reports the fight state has ended, it hands off to
    /// OnCloseButtonPress and skips the refresh. Otherwise only the info block is refreshed.
    /// </summary>
    void Process(int time)
    {
        if(AllianceWarPayload.Instance.IsFightStateEnd)
        {
            OnCloseButtonPress();
            return;
        }
        UpdateInfoData();
    }

    /// <summary>
    /// The removal handlers close the dialog only for the building at this coordinate. The update
    /// handlers below refresh only for the same coordinate.
    /// </summary>
    void OnWareHouseRemoved(AllianceWareHouseData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnWareHouseUpdated(AllianceWareHouseData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    void OnSuperMineRemoved(AllianceSuperMineData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnSuperMineUpdated(AllianceSuperMineData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    void OnPortalRemoved(AlliancePortalData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnPortalUpdated(AlliancePortalData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    void OnHospitalRemoved(AllianceHospitalData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnHospitalUpdated(AllianceHospitalData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    void OnValhallaDataRemoved(AllianceValhallaData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnValhallaDataUpdated(AllianceValhallaData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    void OnTempleRemoved(AllianceTempleData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnTempleUpdated(AllianceTempleData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    void OnFortressRemoved(AllianceFortressData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            OnCloseHandler();
    }

    void OnFortressUpdated(AllianceFortressData obj)
    {
        if (_allianceBuildingCoor.Equals(obj.Location))
            UpdateUI();
    }

    void OnMarchDataUpdated(long marchId)
    {
        UpdateUI();
    }

    void OnMarchDataRemoved()
    {
        UpdateUI();
    }
    
    /// <summary>
    /// Null tile data falls through to the defender description, the same text the player's own
    /// alliance sees.
    /// </summary>
    string GetHint()
    {
        string ret = string.Empty;
        if (_tileData != null && _tileData.AllianceID != PlayerData.inst.allianceId)
        {
            ret = Utils.XLAT("alliance_war_occupy_plunder_description");
        }
        else
        {
            ret = Utils.XLAT("alliance_war_occupy_defender_description");
        }
        return ret;
    }

    /// <summary>
    /// Produces "(acronym)name". The bracketed acronym is left out when the owning alliance is not
    /// in the local alliance database.
    /// </summary>
    string GetTitle()
    {
        TileData td = PVPMapData.MapData.GetReferenceAt(_allianceBuildingCoor);
        AllianceData data = DBManager.inst.DB_Alliance.Get(td.AllianceID);
        StringBuilder sb = new StringBuilder();
        if (data != null)
        {
            sb.Append("(" + data.allianceAcronym + ")");
        }
        string buidlingName = AllianceBuildUtils.GetAllianceBuildingName(_tileType, _allianceBuildingCoor);
        sb.Append(buidlingName);
        return sb.ToString();
    }

    /// <summary>
    /// Does nothing if the controller reports a march or rally already aimed at the target
    /// alliance, or if the tile is neither a fortress nor a temple with data.
    /// </summary>
    public void OnRetakeButtonClick()
    {
        if(PVPSystem.Instance.Controller != null &&
            PVPSystem.Instance.Controller.HasMarchOrRallyToTargetAlliance(true))
        {
            return;
        }
        MarchAllocDlg.MarchType marchType;
        if (_tileType == TileType.AllianceFortress &&
            _tileData.FortressData != null)
        {
            // The player's alliance owns it, so it defaults to reinforce. It switches to attack
            // when another alliance holds AcOwnerAllianceID, where 0 means no occupier. A building
            // owned by another alliance is always attacked.
            if(_tileData.FortressData.allianceId == PlayerData.inst.allianceId) 
            {
                marchType = MarchAllocDlg.MarchType.fortressReinforce;
                if (_tileData.FortressData.AcOwnerAllianceID != 0 &&
                        _tileData.FortressData.AcOwnerAllianceID != PlayerData.inst.allianceId)
                {
                    marchType = MarchAllocDlg.MarchType.fortressAttack;
                }
            }
            else
            {
                marchType = MarchAllocDlg.MarchType.fortressAttack;
            }
            UIManager.inst.OpenDlg("MarchAllocDlg", new MarchAllocDlg.Parameter()
            {
                location = _tileData.Location,
                marchType = marchType,
                isAcMarch = true,
            }, true, true, true);
        }
        else if (_tileType == TileType.AllianceTemple &&
            _tileData.TempleData != null)
        {
            if (_tileData.TempleData.allianceId == PlayerData.inst.allianceId)
            {
                marchType = MarchAllocDlg.MarchType.templeReinforce;
                if (_tileData.TempleData.AcOwnerAllianceID != 0 &&
                        _tileData.TempleData.AcOwnerAllianceID != PlayerData.inst.allianceId)
                {
                    marchType = MarchAllocDlg.MarchType.templeAttack;
                }
            }
            else
            {
                marchType = MarchAllocDlg.MarchType.templeAttack;
            }
            UIManager.inst.OpenDlg("MarchAllocDlg", new MarchAllocDlg.Parameter()
            {
                location = _tileData.Location,
                marchType = marchType,
                isAcMarch = true,
            }, true, true, true);
        }
    }

    /// <summary>
    /// Delegates to the PVP controller's rally on the current tile. Unlike retake, it runs no prior
    /// march check here.
    /// </summary>
    public void OnRallyButtonClick()
    {
        PVPSystem.Instance.Controller.RallyCurTile(true);
    }

    /// <summary>
    /// Passes the stored tile data to the ore detail popup.
    /// </summary>
    public void OnOreDetailButtonClick()
    {
        AllianceWarOreDetailPopup.Parameter p = new AllianceWarOreDetailPopup.Parameter();
        p.tileData = _tileData;
        UIManager.inst.OpenPopup("AllianceWar/AllianceWarOreDetailPopup", p);
    }
}
