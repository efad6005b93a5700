/*
 * Shows a popup that creates a bookmark for one map tile. OnShow takes the tile from its
 * Parameter, stores the tile's coordinate and resets the chosen category. UpdateUI then fills the
 * coordinate labels, puts a default name based on the tile type into the input and checks the
 * location toggle. Toggle changes record the index of the checked toggle, and GetBookmarkType
 * turns that index into a bookmark type when Create is pressed. OnCreatePressed encodes the
 * bookmark, adds the player uid, sends the add request and closes the popup straight away; only
 * the success toast waits for the reply.
 */
using System.Collections;
using Logic;
using UI;
using UnityEngine;

/// <summary>
/// 添加书签弹窗
/// </summary>
public class BookmarkCreatePopup : Popup
{
	/// <summary>
	/// 界面参数
	/// </summary>
	public class Parameter : Popup.PopupParameter
	{
		/// <summary>
		/// Must not be null: OnShow reads its Location, and GetDefaultName reads its type, user,
		/// alliance and building data.
		/// </summary>
		public TileData tileData;
	}

	public UILabel m_K;
	public UILabel m_X;
	public UILabel m_Y;
	/// <summary>
	/// The order of the toggles matters: GetBookmarkType maps index 0, 1 and 2 to location, fav and
	/// camp. UpdateUI indexes this array with the numeric value of BookmarkType.location.
	/// </summary>
	public UIToggle[] m_Toggles;
	public UIInput m_Input;

	/// <summary>
	/// 界面参数
	/// </summary>
	private Parameter m_Parameter;

	/// <summary>
	/// 坐标
	/// </summary>
	private Coordinate m_Location;

	/// <summary>
	/// 选择的标签类型
	/// </summary>
	private int m_SelectedIndex = -1;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		// The as-cast gives null for any other parameter type, and the next line would then throw.
		m_Parameter = orgParam as Parameter;

		m_Location = m_Parameter.tileData.Location;

		// Reset so a choice from an earlier showing does not carry over; while it stays -1,
		// GetBookmarkType falls back to location.
		m_SelectedIndex = -1;

		UpdateUI();
	}

	public void UpdateUI()
	{
		m_K.text = m_Location.K.ToString();
		m_X.text = m_Location.X.ToString();
		m_Y.text = m_Location.Y.ToString();
		// The name is only a suggestion, and the player can edit it before pressing Create.
		m_Input.value = GetDefaultName(m_Parameter.tileData);
		m_Toggles[(int)BookmarkType.location].Set(true);
	}

	public void OnClosePressed()
	{
		UIManager.inst.ClosePopup(ID);
	}

	public void OnToggleChanged()
	{
		// Stores the index of the first checked toggle, or -1 if none is checked.
		m_SelectedIndex = GetSelectedIndex();
	}

	public void OnCreatePressed()
	{
		DB.Bookmark bookmark = new DB.Bookmark();
		bookmark.markName = m_Input.value;
		bookmark.type = GetBookmarkType();
		bookmark.coordinate = m_Location;
		Hashtable data = bookmark.Encode();
		// Hashtable.Add throws if Encode has already written a "uid" key.
		data.Add("uid", PlayerData.inst.uid);

		// The callback ignores the result and the original data; it only shows the toast.
		MessageHub.inst.GetPortByAction("Player:addBookmark").SendRequest(data, (result, orgData) =>
		{
		    ToastManager.Instance.AddBasicToast("toast_bookmark_success");
		});

		// The popup closes without waiting for the server's answer, so a failed request gives the
		// player no message here.
		OnClosePressed();
	}

	/// <summary>
	/// 获取选中的下标
	/// </summary>
	/// <returns></returns>
	private int GetSelectedIndex()
	{
		// Scans the toggles in array order and returns the first checked one, so a lower index
		// wins if more than one is checked.
		for (int i = 0; i < m_Toggles.Length; ++i)
		{
			if (m_Toggles[i].value)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// 获取默认名称
	/// </summary>
	/// <param name="tileData"></param>
	/// <returns></returns>
	private string GetDefaultName(TileData tileData)
	{
		// userData is used only in the City and Camp cases, and allianceData only in the
		// alliance-building cases.
		DB.UserData userData = tileData.UserData;
		DB.AllianceData allianceData = DB.DBManager.inst.DB_Alliance.Get(tileData.AllianceID);

		TileType tileType = tileData.TileType;

		// Fixed tile kinds return a translated name. Alliance buildings return the alliance
		// acronym in brackets plus the building's own name, or the config's LocalName when that
		// name is empty. For example, acronym XYZ with an empty name gives "[XYZ]" followed by the
		// localised building name.
		switch (tileType)
		{
			case TileType.Resource1:
				return Utils.XLAT("tiles_farm_l1_01_name");
			case TileType.Resource2:
				return Utils.XLAT("tiles_lumber_l1_01_name");
			case TileType.Resource3:
				return Utils.XLAT("tiles_mine_l1_01_name");
			case TileType.Resource4:
				return Utils.XLAT("tiles_house_l1_01_name");
			case TileType.PitMine:
				return Utils.XLAT("event_fire_kingdom_dragon_nest_name");
			case TileType.City:
				{
					return userData.userName_Alliance_Name;
				}
			case TileType.GveCamp:
				{
					return Utils.XLAT("gve_tile_name");
				}
			case TileType.Camp:
				{
					return userData.userName_Alliance_Name + " " + Utils.XLAT("PVE_PLAYERCAMP_NAME");
				}
			case TileType.AllianceFortress:
				{
					DB.AllianceFortressData fortressData = tileData.FortressData;
					// When the tile has no building data, break leaves the switch and the tileset
					// name at the end is used.
					if (fortressData != null)
					{
						AllianceBuildingStaticInfo staticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(fortressData.ConfigId);
						return "[" + allianceData.allianceAcronym + "]" + (!string.IsNullOrEmpty(fortressData.Name) ? fortressData.Name : staticInfo.LocalName);
					}
					break;
				}
			case TileType.AllianceWarehouse:
				{
					DB.AllianceWareHouseData wareHouseData = tileData.WareHouseData;
					if (wareHouseData != null)
					{
						AllianceBuildingStaticInfo staticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(wareHouseData.ConfigId);
						return "[" + allianceData.allianceAcronym + "]" + (!string.IsNullOrEmpty(wareHouseData.Name) ? wareHouseData.Name : staticInfo.LocalName);
					}

					break;
				}
			case TileType.AllianceSuperMine:
				{
					DB.AllianceSuperMineData superMineData = tileData.SuperMineData;
					if (superMineData != null)
					{
						AllianceBuildingStaticInfo staticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(superMineData.ConfigId);
						return "[" + allianceData.allianceAcronym + "]" + (!string.IsNullOrEmpty(superMineData.Name) ? superMineData.Name : staticInfo.LocalName);
					}
					break;
				}
			case TileType.AllianceHospital:
				{
					DB.AllianceHospitalData hospitalData = tileData.HospitalData;
					if (hospitalData != null)
					{
						AllianceBuildingStaticInfo staticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(hospitalData.ConfigId);
						return "[" + allianceData.allianceAcronym + "]" + (!string.IsNullOrEmpty(hospitalData.Name) ? hospitalData.Name : staticInfo.LocalName);
					}
					break;
				}
			case TileType.AllianceValhalla:
				{
					DB.AllianceValhallaData valhallaData = tileData.ValhallaData;
					if (valhallaData != null)
					{
						AllianceBuildingStaticInfo staticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(valhallaData.ConfigId);
						return "[" + allianceData.allianceAcronym + "]" + (!string.IsNullOrEmpty(valhallaData.Name) ? valhallaData.Name : staticInfo.LocalName);
					}
					break;
				}
			case TileType.AlliancePortal:
				{
					DB.AlliancePortalData portalData = tileData.PortalData;
					if (portalData != null)
					{
						AllianceBuildingStaticInfo staticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(portalData.ConfigId);
						return "[" + allianceData.allianceAcronym + "]" + (!string.IsNullOrEmpty(portalData.Name) ? portalData.Name : staticInfo.LocalName);
					}
					break;
				}
			case TileType.AllianceTemple:
				{
					DB.AllianceTempleData templeData = tileData.TempleData;
					if (templeData != null)
					{
						AllianceBuildingStaticInfo staticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(templeData.ConfigId);
						return "[" + allianceData.allianceAcronym + "]" + (!string.IsNullOrEmpty(templeData.Name) ? templeData.Name : staticInfo.LocalName);
					}
					break;
				}
			case TileType.WonderTower:
				{
					DB.WonderTowerData wonderTowerData = tileData.WonderTowerData;
					// A wonder tower with no data or no custom name also falls through to the
					// tileset name.
					if (wonderTowerData != null && !string.IsNullOrEmpty(wonderTowerData.Name))
					{
						return wonderTowerData.Name;
					}
					break;
				}
			case TileType.Wonder:
				return Utils.XLAT("throne_wonder_name");
		}

		// Fallback for all other tile types: the tile's tileset prefab name plus "_name" is used
		// as a localisation key. For example, prefab "rock" gives the key "rock_name". It reads
		// m_Parameter.tileData, which is the same object this class passes in as the argument.
		return Utils.XLAT(PVPMapData.MapData.Tileset[m_Parameter.tileData.TileID].PrefabName + "_name");
	}

	/// <summary>
	/// 获取标签类型
	/// </summary>
	/// <returns></returns>
	private int GetBookmarkType()
	{
		// -1 (nothing reported) and any index above 2 both fall back to location.
		switch (m_SelectedIndex)
		{
			case 0:
				return (int)BookmarkType.location;
			case 1:
				return (int)BookmarkType.fav;
			case 2:
				return (int)BookmarkType.camp;
			default:
				return (int)BookmarkType.location;
		}
	}

	/// <summary>
	/// 获取下标
	/// </summary>
	/// <param name="type"></param>
	/// <returns></returns>
	private int GetIndex(int type)
	{
		// The reverse of GetBookmarkType: it turns a stored type into a toggle index, and any
		// unknown type gives 0.
		switch (type)
		{
			case (int)BookmarkType.location:
				return 0;
			case (int)BookmarkType.fav:
				return 1;
			case (int)BookmarkType.camp:
				return 2;
			default:
				return 0;
		}
	}
}
