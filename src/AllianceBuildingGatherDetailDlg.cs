/*
 * Shows a detail dialog for an alliance super mine, fixed to that tile type. It lists status,
 * remaining resources, gathering speed, an optional maximum, the gathering marches and a demolish
 * action. OnOpen stores the coordinate, config id and tile data, focuses the map, fills the UI and
 * subscribes to the super-mine table and a per-second tick; OnClose clears and unsubscribes. Table
 * events are matched by config id rather than location, so an update redraws and a removal closes,
 * while demolish shows one confirmation, sends a take-back request with the coordinate and closes.
 */
using System.Collections;
using System.Collections.Generic;
using UI;
using UnityEngine;
using System.Text;
using DB;

public class AllianceBuildingGatherDetailDlg : Dialog
{
	public AllianceBuildingConstructInfo info;
	public AllianceBuildingConstructSlotContainer container;
	public UILabel title;
	public UILabel hint;
	public UIWidget m_FocusTarget;

	public UIButton demolishBtn;
	public UIButton demolishBtn1;
	//data
	private Coordinate allianceBuildingCoor;
	/// <summary>
	/// The config id from the parameter drives every resource figure below and is the key the table
	/// handlers match against.
	/// </summary>
	private long allianceBuildingConfigId;
	private TileData tileData;
	/// <summary>
	/// Set in OnDestroy so UpdateUI returns early for events that arrive after the component is
	/// destroyed.
	/// </summary>
	private bool isDestroy;

	public class Parameter : Dialog.DialogParameter
	{
		public Coordinate cor;
		public long buildingConfigId;
		public TileData tileData;
	}

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		Parameter p = orgParam as Parameter;
		if (p != null)
		{
			allianceBuildingCoor = p.cor;
			allianceBuildingConfigId = p.buildingConfigId;
			tileData = p.tileData;
		}
		var pos = PVPMapData.MapData.ConvertTileKXYToWorldPosition(allianceBuildingCoor);
		PVPSystem.Instance.Map.FocusTile(pos, m_FocusTarget);
		UIManager.inst.CloseKingdomTouchCircle();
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
		if (isDestroy)
		{
			return;
		}
		UpdateInfoData();

		// Marches are looked up as a super mine at the stored coordinate, and both SetData calls
		// pass false.
		List<long> marchIDs = AllianceBuildUtils.GetAllianceBuildingMarchData(TileType.AllianceSuperMine,allianceBuildingCoor);
		container.SetData(tileData,false);
		container.SetData(marchIDs,false);

		title.text = GetTitle();
		hint.text = Utils.XLAT("alliance_resource_building_gather_speed_tip");
		UpdateDemolishBtnState();
	}

	private void UpdateInfoData()
	{
		long buildingConfigId = 0;
		// tileType is fixed to AllianceSuperMine, so only that case of the switch below runs.
		TileType tileType = TileType.AllianceSuperMine;

		TileData mapData = PVPMapData.MapData.GetReferenceAt(allianceBuildingCoor);
		// mapData is dereferenced here for its MarchID, so a reference tile must exist at the
		// coordinate.
		MarchData march = DBManager.inst.DB_March.Get( mapData.MarchID);

		switch (tileType)
		{
		case TileType.AllianceWarehouse:
			buildingConfigId = mapData.WareHouseData.ConfigId;
			break;
		case TileType.AllianceSuperMine:
			buildingConfigId = mapData.SuperMineData.ConfigId;
			break;
		default:
			break;
		}
		// These figures come from allianceBuildingConfigId passed in the parameter, not from the
		// config id read from the map above.
		long maxTimes = AllianceBuildUtils.GetSuperMineGatheredResources(allianceBuildingConfigId);

		string status = AllianceBuildUtils.GetAllianceBuildingStateString(allianceBuildingCoor, tileType);
		string remainResource = Utils.FormatThousands(AllianceBuildUtils.GetSuperMineRemainingResources(allianceBuildingConfigId).ToString());
		string speed = AllianceBuildUtils.GetSuperMineGatheringSpeed(allianceBuildingConfigId, allianceBuildingCoor);
		AllianceBuildingConstructInfo.InfoData infoData = new AllianceBuildingConstructInfo.InfoData();
		infoData.content.Add(status);
		infoData.content.Add(remainResource);
		infoData.content.Add(speed);

		// A maximum of zero or more is added as a fourth content line, with showtime on and
		// updateTime off. A negative value leaves three lines and no time display.
		if (maxTimes >= 0 )
		{
			infoData.showtime = true;
			infoData.updateTime = false;
		    string maxResource = Utils.FormatThousands(maxTimes.ToString());
			infoData.content.Add(maxResource);
		}
		else
		{
			infoData.showtime = false;
		}
		info.SeedData(infoData);
	}

	private void UpdateInfoEachSec(int time)
	{
		UpdateInfoData();
	}

	private void AddEventHandler()
	{
		DBManager.inst.DB_AllianceSuperMine.onDataUpdate += OnSuperMineUpdated;
		DBManager.inst.DB_AllianceSuperMine.onDataRemove += OnSuperMineRemoved;
		// UpdateInfoEachSec rebuilds the info block once every oscillator second.
		Oscillator.Instance.secondEvent += UpdateInfoEachSec;
	}

	private void RemoveEventHandler()
	{
		DBManager.inst.DB_AllianceSuperMine.onDataUpdate -= OnSuperMineUpdated;
		DBManager.inst.DB_AllianceSuperMine.onDataRemove -= OnSuperMineRemoved;
		// Skipped when Oscillator.IsAvailable is false, so closing does not touch an unavailable
		// singleton.
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= UpdateInfoEachSec;
		}
	}
	private void OnSuperMineRemoved(AllianceSuperMineData obj)
	{
		// Only the mine whose config id equals the stored one closes or redraws this dialog.
		if (allianceBuildingConfigId == obj.ConfigId)
		{
			OnCloseHandler();
		}
	}
	private void OnSuperMineUpdated(AllianceSuperMineData obj)
	{
		if (allianceBuildingConfigId == obj.ConfigId)
		{
			UpdateUI();
		}
	}

	public void OnDemolishBtnClicked()
	{
		string name = AllianceBuildUtils.GetAllianceBuildingName(TileType.AllianceSuperMine,allianceBuildingCoor);
		var constructionName = I2.Loc.ScriptLocalization.Get(name);
		var msg = string.Format(I2.Loc.ScriptLocalization.Get("alliance_buildings_confirm_demolish_description"),constructionName);
		string title = I2.Loc.ScriptLocalization.Get("alliance_buildings_confirm_placement_button");
		string yesText = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm");
		string noText = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel");

		UIManager.inst.ShowConfirmationBox(title, msg, yesText, noText, ChooseConfirmationBox.ButtonState.YESNO_BTN_IN_GROUP, ConfirmDemolish, null);
	}
		
	private string GetTitle()
	{
		AllianceData allianceData = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
		StringBuilder sb = new StringBuilder();
		if (allianceData != null)
		{
			sb.Append("(" + allianceData.allianceAcronym + ")");
		}
		string name = AllianceBuildUtils.GetAllianceBuildingName(TileType.AllianceSuperMine, allianceBuildingCoor);
		sb.Append(name);
		return sb.ToString();
	}

	private void UpdateDemolishBtnState()
	{
		bool isAutuority = (Utils.IsR5Member() || Utils.IsR4Member());
		// Only R4 and R5 members get an enabled demolish button; demolishBtn1 is not changed.
		demolishBtn.isEnabled = isAutuority;
	}
		
	private void ConfirmDemolish()
	{
		Hashtable ht = new Hashtable();
		ht["k"] = allianceBuildingCoor.K;
		ht["x"] = allianceBuildingCoor.X;
		ht["y"] = allianceBuildingCoor.Y;
		MessageHub.inst.GetPortByAction("Map:takeBackAllianceBuilding").SendRequest(ht, null);
		// Closes right after sending with a null callback, without awaiting the reply.
		OnCloseButtonPress();
	}
}
