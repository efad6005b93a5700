/*
 * Shows a detail dialog for one alliance building on the PVP map, identified by its coordinate and
 * tile type. The dialog lists status, durability, troop deployment, a job timer, the defending
 * marches and a demolish action. OnOpen stores the parameter, focuses the map on the tile, fills
 * the UI, then subscribes to the database table for that tile type plus a per-second tick; OnClose
 * clears the widgets and unsubscribes from the same table. Update events at the stored coordinate
 * redraw the dialog and remove events close it, while demolishing goes through one or two
 * confirmation boxes before a take-back request is sent.
 */
using System.Collections;
using System.Text;
using UI;
using UnityEngine;
using System.Collections.Generic;
using DB;

public class AllianceBuildingDefendDetailDlg : Dialog
{
	/// <summary>
	/// info receives the three status lines and the optional timer built by UpdateInfoData;
	/// container lists the tile and its marches.
	/// </summary>
	public AllianceBuildingConstructInfo info;
	public AllianceBuildingConstructSlotContainer container;
	public UILabel title;
	public UILabel hint;
	public UIWidget m_FocusTarget;

	/// <summary>
	/// demolishBtn is enabled by rank in UpdateDemolishBtnState; for temples UpdateInfoData hides
	/// it and shows demolishBtn1 instead.
	/// </summary>
	public UIButton demolishBtn;
	public UIButton demolishBtn1;
	//data
	private Coordinate allianceBuildingCoor;
	/// <summary>
	/// tileType picks the config lookup, the event tables, the hint and the take-back action. It
	/// must stay unchanged between AddEventHandler and RemoveEventHandler so the same handlers are
	/// detached that were attached.
	/// </summary>
	private TileType tileType;
	private TileData tileData;
	/// <summary>
	/// Set when Unity destroys the component, so UpdateUI stops writing to widgets if a database
	/// event arrives afterwards.
	/// </summary>
	private bool isDestroy;

	public class Parameter : Dialog.DialogParameter
	{
		public Coordinate cor;
		public TileType type;
		public TileData tileData;
	}

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		Parameter p = orgParam as Parameter;
		// Without a Parameter the fields keep whatever values they already held, and the rest of
		// OnOpen runs with them.
		if (p != null)
		{
			allianceBuildingCoor = p.cor;
			tileType = p.type;
			tileData = p.tileData;
		}

		var pos = PVPMapData.MapData.ConvertTileKXYToWorldPosition(allianceBuildingCoor);
		PVPSystem.Instance.Map.FocusTile(pos, m_FocusTarget);
		UIManager.inst.CloseKingdomTouchCircle();
		// The UI is filled before handlers are attached, so the first draw does not depend on any
		// event.
		UpdateUI();
		AddEventHandler();
	}

	void OnDestroy()
	{
		isDestroy = true;
	}

	public override void OnClose(UIControler.UIParameter orgParam)
	{
		base.OnClose(orgParam);

		// Clear runs before unsubscribing; both rely on tileType still matching what
		// AddEventHandler used.
		Clear();
		RemoveEventHandler();
	}

	public void OnCloseHandler()
	{
		UIManager.inst.CloseDlg();
	}

	private void Clear()
	{
		info.Clear();
		container.Clear();
	}

	private void UpdateUI()
	{
		if(isDestroy)
		{
			return;
		}
		UpdateInfoData();
		// Marches are fetched on each refresh, so an update that adds or removes a defender shows
		// in the list on the next UpdateUI.
		List<long> marchIDs = AllianceBuildUtils.GetAllianceBuildingMarchData(tileType,allianceBuildingCoor);
		container.SetData(tileData,false);
		container.SetData(marchIDs,true);

		title.text = GetTitle();
		hint.text = GetHintByTileType(tileType);
		UpdateDemolishBtnState();
	}
		
	private void UpdateInfoData()
	{
		long buildingConfigId = 0;
		// Reads the map reference at the coordinate; its per-type sub-record supplies the config
		// id used for durability below.
		TileData referenceData = PVPMapData.MapData.GetReferenceAt(allianceBuildingCoor);

		switch (tileType)
		{
		case TileType.AllianceWarehouse:
			buildingConfigId = referenceData.WareHouseData.ConfigId;
			break;
		case TileType.AllianceSuperMine:
			buildingConfigId = referenceData.SuperMineData.ConfigId;
			break;
		case TileType.AlliancePortal:
			buildingConfigId = referenceData.PortalData.ConfigId;
			break;
		case TileType.AllianceHospital:
			buildingConfigId = referenceData.HospitalData.ConfigId;
			break;
		case TileType.AllianceValhalla:
			buildingConfigId = referenceData.ValhallaData.ConfigId;
			break;
		// Temple is the only case that also changes widgets: it shows the super-defend display and
		// swaps the demolish buttons. Because Process calls UpdateInfoData every second, this
		// toggling repeats on each tick.
		case TileType.AllianceTemple:
			buildingConfigId = referenceData.TempleData.ConfigId;
			container.ShowSuperDefend();
			demolishBtn.gameObject.SetActive(false);
			demolishBtn1.gameObject.SetActive(true);
			break;
		// Unlisted types leave buildingConfigId at 0, and the durability figures are then computed
		// for config id 0.
		default:
			break;
		}

		string status = AllianceBuildUtils.GetAllianceBuildingStateString(allianceBuildingCoor,tileType);
		// Durability is shown as current/full, so 750 and 1000 give "750/1000"; deployment below
		// is current/max troops, e.g. "3/5".
		string durabilityText = AllianceBuildUtils.CalcMyAllianceBuildingDurability(buildingConfigId) + "/" + AllianceBuildUtils.GetFullDurability(buildingConfigId);
		string deployment = AllianceBuildUtils.GetAllianceBuildingCurrentTroopCount(allianceBuildingCoor,tileType, false) + "/" + AllianceBuildUtils.GetAllianceBuildingMaxTroopCount(allianceBuildingCoor,tileType);
		AllianceBuildingConstructInfo.InfoData infoData = new AllianceBuildingConstructInfo.InfoData();
		infoData.content.Add(status);
		infoData.content.Add(durabilityText);
		infoData.content.Add(deployment);

		long remainTime = AllianceBuildUtils.GetBuildingJobRemainedTime(allianceBuildingCoor, tileType);
		// A positive remaining time turns the timer on; zero or a negative value hides it.
		if (remainTime > 0)
		{
			infoData.showtime = true;
			infoData.remaintime = remainTime;
		}
		else
		{
			infoData.showtime = false;
		}
		info.SeedData(infoData);
	}

	private void AddEventHandler()
	{
		switch (tileType)
		{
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
			DBManager.inst.DB_AllianceValhalla.OnDataUpdate += OnValhallaUpdated;
			DBManager.inst.DB_AllianceValhalla.OnDataRemove += OnValhallaRemoved;
			break;
		default:
			break;
		}
		// Process calls UpdateInfoData once per oscillator second, keeping the status lines and
		// timer current while the dialog is open.
		Oscillator.Instance.secondEvent += Process;
	}

	private void RemoveEventHandler()
	{
		switch (tileType)
		{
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
		case TileType.AllianceTemple:
			DBManager.inst.DB_AllianceTemple.onDataUpdate -= OnTempleUpdated;
			DBManager.inst.DB_AllianceTemple.onDataRemoved -= OnTempleRemoved;
			break;
		case TileType.AllianceValhalla:
			DBManager.inst.DB_AllianceValhalla.OnDataUpdate -= OnValhallaUpdated;
			DBManager.inst.DB_AllianceValhalla.OnDataRemove -= OnValhallaRemoved;
			break;
		default:
			break;
		}

		// The oscillator unsubscribe is skipped when Oscillator.IsAvailable is false, so closing
		// does not touch an unavailable singleton.
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= Process;
		}
	}

	private void Process(int time)
	{
		UpdateInfoData();
	}

	private void OnTileDataUpdate(System.Object data)
	{
		SuperDefendPayload.Instance.ShowSuperDefendToast();
	}

	/// <summary>
	/// Each remove/update handler below compares the record's Location with the stored coordinate,
	/// because a table raises events for every building of its type. A match on remove closes the
	/// dialog and a match on update redraws it.
	/// </summary>
	private void OnWareHouseRemoved(AllianceWareHouseData obj)
	{
		if (allianceBuildingCoor.Equals(obj.Location))
		{
			OnCloseHandler();
		}
	}
	private void OnWareHouseUpdated(AllianceWareHouseData obj)
	{
		if (allianceBuildingCoor.Equals(obj.Location))
		{
			UpdateUI();
		}
	}
	private void OnSuperMineRemoved(AllianceSuperMineData obj)
	{
		if (allianceBuildingCoor.Equals(obj.Location))
		{
			OnCloseHandler();
		}
	}
	private void OnSuperMineUpdated(AllianceSuperMineData obj)
	{
		if (allianceBuildingCoor.Equals(obj.Location))
		{
			UpdateUI();
		}
	}
	private void OnPortalRemoved(AlliancePortalData obj)
	{
		if (allianceBuildingCoor.Equals(obj.Location))
		{
			OnCloseHandler();
		}
	}
	private void OnPortalUpdated(AlliancePortalData obj)
	{
		if (allianceBuildingCoor.Equals(obj.Location))
		{
			UpdateUI();
		}
	}
	private void OnHospitalRemoved(AllianceHospitalData obj)
	{
		if (allianceBuildingCoor.Equals(obj.Location))
		{
			OnCloseHandler();
		}
	}
	private void OnHospitalUpdated(AllianceHospitalData obj)
	{
		if (allianceBuildingCoor.Equals(obj.Location))
		{
			UpdateUI();
		}
	}
	private void OnTempleUpdated(AllianceTempleData obj)
	{
		if (allianceBuildingCoor.Equals(obj.Location))
		{
			UpdateUI();
		}
	}
	private void OnTempleRemoved(AllianceTempleData obj)
	{
		if (allianceBuildingCoor.Equals(obj.Location))
		{
			OnCloseHandler();
		}
	}
	private void OnValhallaRemoved(AllianceValhallaData obj)
	{
		if (allianceBuildingCoor.Equals(obj.Location))
		{
			OnCloseHandler();
		}
	}
	private void OnValhallaUpdated(AllianceValhallaData obj)
	{
		if (allianceBuildingCoor.Equals(obj.Location))
		{
			UpdateUI();
		}
	}

	private string GetHintByTileType(TileType tileType)
	{
		string result = string.Empty;
		string locKey = string.Empty;
		// Super mine and portal share one hint key; hospital, Valhalla and any other type reach
		// the default and look up an empty key.
		switch (tileType)
		{
		case TileType.AllianceWarehouse:
			locKey = "alliance_storehouse_resources_tip";
			break;
		case TileType.AllianceSuperMine:
			locKey = "alliance_resource_building_gather_speed_tip";
			break;
		case TileType.AlliancePortal:
			locKey = "alliance_resource_building_gather_speed_tip";
			break;
		case TileType.AllianceTemple:
			locKey = "alliance_fort_troop_hospital_tip";
			break;
		default:
			locKey = string.Empty;
			break;
		}
		result = I2.Loc.ScriptLocalization.Get(locKey);
		return result;
	}

	public void OnDemolishBtnClicked()
	{
		// While the alliance is in a war, a first confirmation appears and only its yes button
		// goes on to Demolish, which shows a second confirmation. Otherwise only the second
		// confirmation appears.
		if (AllianceWarPayload.Instance.IsAllianceCurrentJoined())
		{
			string title = I2.Loc.ScriptLocalization.Get("alliance_buildings_confirm_placement_button");
			string msg = I2.Loc.ScriptLocalization.Get("alliance_war_demolish_confirm_description");
			string yesText = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm");
			string noText = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel");
			UIManager.inst.ShowConfirmationBox(title, msg, yesText, noText, ChooseConfirmationBox.ButtonState.YESNO_BTN_IN_GROUP, Demolish, null);
		}
		else
		{
			Demolish();
		}
	}

	private void Demolish()
	{
		string name = AllianceBuildUtils.GetAllianceBuildingName(tileType, allianceBuildingCoor);
		var constructionName = I2.Loc.ScriptLocalization.Get(name);
		var msg = string.Format(I2.Loc.ScriptLocalization.Get("alliance_buildings_confirm_demolish_description"), constructionName);
		string title = I2.Loc.ScriptLocalization.Get("alliance_buildings_confirm_placement_button");
		// While super defend has time left, the message becomes a warning naming the owner of the
		// first defending march that is a super-defend march with a record in DB_March. If no
		// march qualifies, the owner parameter stays empty.
		if (SuperDefendPayload.Instance.LeftTime > 0)
		{
			List<long> marchIds = AllianceBuildUtils.GetAllianceBuildingMarchData(tileType,allianceBuildingCoor);
			string marchOwner = string.Empty;
			for (int i = 0; i < marchIds.Count; i++)
			{
				if (SuperDefendPayload.Instance.IsSuperDefendMarch(marchIds[i]))
				{
					MarchData data = DBManager.inst.DB_March.Get(marchIds[i]);
					if (data != null)
					{
						marchOwner = data.ownerUserName;
						break;
					}
				}
			}
			Dictionary<string, string> parms = new Dictionary<string, string>();
			// Keys "0" and "1" are the placeholders GetWithPara fills: the owner name, then the
			// localized building name.
			parms.Add("0", marchOwner);
			parms.Add("1", constructionName);
			msg = I2.Loc.ScriptLocalization.GetWithPara("march_mega_defense_demolish_warning_description",parms);
		}
		string yesText = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm");
		string noText = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel");

		UIManager.inst.ShowConfirmationBox(title, msg, yesText, noText, ChooseConfirmationBox.ButtonState.YESNO_BTN_IN_GROUP, ConfirmDemolish, null);
	}

	private string GetTitle()
	{
		// The title is the alliance acronym in brackets followed by the building name, so acronym
		// ABC gives "(ABC)" plus the name. Without alliance data only the name is shown.
		AllianceData allianceData = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
		StringBuilder sb = new StringBuilder();
		if (allianceData != null)
		{
			sb.Append("(" + allianceData.allianceAcronym + ")");
		}
		string name = AllianceBuildUtils.GetAllianceBuildingName(tileType, allianceBuildingCoor);
		sb.Append(name);
		return sb.ToString();
	}

	private void UpdateDemolishBtnState()
	{
		// Only R4 and R5 members get an enabled button; demolishBtn1 is not changed here.
		bool isAutuority = (Utils.IsR5Member() || Utils.IsR4Member());
		demolishBtn.isEnabled = isAutuority;
	}

	private void ConfirmDemolish()
	{
		// The request carries only k, x and y from the stored coordinate, and temples use their
		// own take-back action.
		Hashtable ht = new Hashtable();
		ht["k"] = allianceBuildingCoor.K;
		ht["x"] = allianceBuildingCoor.X;
		ht["y"] = allianceBuildingCoor.Y;
		switch (tileType)
		{
		case TileType.AllianceTemple:
			
			MessageHub.inst.GetPortByAction("Map:takeBackAllianceTemple").SendRequest(ht, null);
			break;
		default:
			MessageHub.inst.GetPortByAction("Map:takeBackAllianceBuilding").SendRequest(ht, null);
			break;
		}
		
		// The dialog closes right after sending with a null callback, so no server reply is
		// awaited here.
		OnCloseButtonPress();
	}
}
