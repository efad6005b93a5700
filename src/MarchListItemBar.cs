/*
 * Renders one row of the march list and keeps it current. Assigning marchId loads the march record
 * from the march DB and draws it at once. After that, each Oscillator secondEvent tick redraws the
 * row with the tick's server time, but only while the component is enabled. SetInfo draws type,
 * state, destination coordinates, icon, progress and troop count, and uses the march state flags
 * to pick which action buttons show. The button handlers use the same march id to recall the
 * march, open the speed-up or detail popup, or move the map.
 */
using UnityEngine;

public class MarchListItemBar : MonoBehaviour
{
	public const DB.MarchData.MarchState STATE_NOT_UPDATE = DB.MarchData.MarchState.invalid;
	/// <summary>
	/// MarchState is used as bit flags: a state sharing any bit with this mask hides the progress
	/// bar, so gathering, encamping, retreating, done, defending and waiting rally marches show no
	/// timer.
	/// </summary>
	public const DB.MarchData.MarchState STATE_NOT_SHOW_PROGRESS_BAR = DB.MarchData.MarchState.gathering | DB.MarchData.MarchState.encamping | DB.MarchData.MarchState.retreat
		| DB.MarchData.MarchState.done | DB.MarchData.MarchState.defending | DB.MarchData.MarchState.rally_waiting;

	#region inner class definition
	/// <summary>
	/// Widget references for one row, serialized so they are wired on the prefab.
	/// </summary>
	[System.Serializable]
	protected class Panel
	{
		public UISprite playerIcon;
		public UILabel marchType;
		public UILabel title;

		public UILabel coordinateK;
		public UILabel coordinateX;
		public UILabel coordinateY;

		public GameObject marchProgressContainer;
		public UILabel marchProgressDescription;
		public UILabel marchProgessInfo;
		public UISlider marchProgressBar;

		public UILabel troopsCount;

		public UIButton BT_Cancle;
		public UIButton BT_SpeedUp;

		public UIButton BT_Info;
		public UIButton BT_Goto;
	}
	#endregion

	#region member properties
	/// <summary>
	/// Cached record for _marchId; it is null when the id is 0, which makes SetInfo return without
	/// drawing.
	/// </summary>
	private DB.MarchData _marchData = null;
	private long _marchId = 0;
	/// <summary>
	/// Moving states; when the march is in either one, PressGotoButton follows the troops instead
	/// of jumping to the target.
	/// </summary>
	private DB.MarchData.MarchState GoTroopsState = DB.MarchData.MarchState.marching | DB.MarchData.MarchState.returning;
	#endregion

	#region protected members
	[SerializeField]
	protected Panel panel;
	#endregion

	#region interface
	public long marchId
	{
		set
		{
			_marchId = value;
			// A nonzero id loads the record and draws it immediately with the current server time,
			// so the row is filled before the next tick; zero clears the cache.
			if(_marchId != 0)
			{
				_marchData = DB.DBManager.inst.DB_March.Get(_marchId);
				SetInfo(NetServerTime.inst.ServerTimestamp);
			}
			else
				_marchData = null;
		}
		get
		{
			return _marchId;
		}
	}
	#endregion

	#region MonoBehaviour

	public void OnEnable ()
	{
		// The subscription follows enable and disable, so a hidden row stops refreshing; OnDisable
		// checks IsAvailable before touching the instance.
		Oscillator.Instance.secondEvent += OnSecond;
	}

	public void OnDisable ()
	{
		if (Oscillator.IsAvailable)
			Oscillator.Instance.secondEvent -= OnSecond;
	}

	public void OnSecond (int serverTime)
	{
		SetInfo(serverTime);
	}

	#endregion

	#region private functions

	/// <summary>
	/// Redraws every widget from the cached record; serverTime is the timestamp that remaining time
	/// and progress are measured against.
	/// </summary>
	private void SetInfo(int serverTime)
	{
		if(_marchData == null)
			return;

		panel.marchType.text = GetTypeName(_marchData.type);
		panel.title.text = GetTitleInfo(_marchData.state);
		
		panel.coordinateK.text = _marchData.endLocation.K.ToString();
		panel.coordinateX.text = _marchData.endLocation.X.ToString();
		panel.coordinateY.text = _marchData.endLocation.Y.ToString();

		RefreshMarchIcon();
		
		if ((_marchData.state & STATE_NOT_SHOW_PROGRESS_BAR) == 0)
		{
			panel.marchProgressContainer.SetActive(true);
			panel.marchProgressDescription.text = GetProgressState(_marchData.state);
			// Remaining time is clamped at zero, so a march past its end time shows 0 rather than
			// a negative timer.
			long remainTime = _marchData.endTime - serverTime;
			if (remainTime < 0)
				remainTime = 0;
			panel.marchProgessInfo.text = Utils.FormatTime(remainTime, false, false, true);
			// Progress is elapsed time multiplied by the stored reciprocal of the duration: start
			// 1000 and duration 200 (reciprocal 0.005) with serverTime 1050 give (1050-1000)*0.005
			// = 0.25.
			panel.marchProgressBar.value = (serverTime - _marchData.startTime) * _marchData.timeDuration.oneOverTimeDuration;
		}
		else
		{
			panel.marchProgressContainer.SetActive(false);			
		}

		panel.troopsCount.text = _marchData.troopsInfo.totalCount.ToString();

		// BT_Cancle shows when the state shares a bit with any of the listed active states;
		// BT_SpeedUp shows only for marching or returning.
		panel.BT_Cancle.gameObject.SetActive((_marchData.state & (DB.MarchData.MarchState.gathering | DB.MarchData.MarchState.attacking | DB.MarchData.MarchState.encamping
			| DB.MarchData.MarchState.marching | DB.MarchData.MarchState.scouting | DB.MarchData.MarchState.rallying | DB.MarchData.MarchState.reinforcing
			| DB.MarchData.MarchState.defending | DB.MarchData.MarchState.trading | DB.MarchData.MarchState.fighting | DB.MarchData.MarchState.rally_waiting)) > 0);
		panel.BT_SpeedUp.gameObject.SetActive((_marchData.state & (DB.MarchData.MarchState.marching | DB.MarchData.MarchState.returning)) > 0);

        // This override must run after the two lines above: a rally in the marching state hides
        // both buttons regardless of the flags.
        if(_marchData.type == DB.MarchData.MarchType.rally && _marchData.state == DB.MarchData.MarchState.marching)
        {
            panel.BT_Cancle.gameObject.SetActive(false);
            panel.BT_SpeedUp.gameObject.SetActive(false);
        }
	}

	/// <summary>
	/// Picks the row icon from the march type; every icon comes from the basic GUI atlas except a
	/// gathered city tile, which uses atlasGUI_2.
	/// </summary>
	private void RefreshMarchIcon()
	{
		switch (_marchData.type) {
		case DB.MarchData.MarchType.attack:
		case DB.MarchData.MarchType.city_attack:
		case DB.MarchData.MarchType.encamp_attack:
		case DB.MarchData.MarchType.gather_attack:
		{
                panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                panel.playerIcon.spriteName = "item_icon_combat";
		}
			break;

		case DB.MarchData.MarchType.encamp:
		{
                panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                panel.playerIcon.spriteName = "kingdom_map_btn";
		}
			break;

		case DB.MarchData.MarchType.gather:
		{
			// Gather marches look up the destination tile; with no tile data the icon falls back
			// to icon_missing, and the break leaves the outer switch.
			var tileData = PVPMapData.MapData.GetReferenceAt (_marchData.endLocation);
			if (tileData == null) {
                panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                panel.playerIcon.spriteName = "icon_missing";
				break;
			}

			var tileType = tileData.TileType;

                // Resource tiles map to their resource icon; unknown tile types also get
                // icon_missing.
                switch (tileType)
                {
                    case TileType.Resource1:
                        panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                        panel.playerIcon.spriteName = "food_icon";
                        break;
                    case TileType.Resource2:
                        panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                        panel.playerIcon.spriteName = "wood_icon";
                        break;
                    case TileType.Resource3:
                        panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                        panel.playerIcon.spriteName = "ore_icon";
                        break;
                    case TileType.Resource4:
                        panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                        panel.playerIcon.spriteName = "silver_icon";
                        break;
                    case TileType.PitMine:
                        panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                        panel.playerIcon.spriteName = "dragon_fossil_icon";
                        break;
                    case TileType.City:
                        panel.playerIcon.atlas = UI.UIManager.inst.atlasGUI_2;
                        panel.playerIcon.spriteName = "icon_my_city";
                        break;
                    default:
                        panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                        panel.playerIcon.spriteName = "icon_missing";
				        break;
                }
			break;
		}

        case DB.MarchData.MarchType.wonder_attack:
               
                panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                panel.playerIcon.spriteName = "icons_mini_honor";
			break;

		case DB.MarchData.MarchType.scout:
		{
                panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                panel.playerIcon.spriteName = "icon_help";
		}
			break;
     
            case DB.MarchData.MarchType.rally:
                panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                panel.playerIcon.spriteName = "war_rally_icon";
                break;
            case DB.MarchData.MarchType.reinforce:
                panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                panel.playerIcon.spriteName = "reinforce_icon";
                break;
            case DB.MarchData.MarchType.trade:
                panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                panel.playerIcon.spriteName = "trading_icon";
                break;

		default:
		{
                panel.playerIcon.atlas = UI.UIManager.inst.atlasBasicGui;
                panel.playerIcon.spriteName = "icon_missing";
		}
			break;
		}
	}

	/// <summary>
	/// Attack variants share one label; types without a case return the enum member's name, e.g.
	/// rally gives "rally".
	/// </summary>
	private string GetTypeName(DB.MarchData.MarchType type)
	{
		switch (type)
		{
		case DB.MarchData.MarchType.attack:
		case DB.MarchData.MarchType.city_attack:
		case DB.MarchData.MarchType.encamp_attack:
		case DB.MarchData.MarchType.gather_attack:
			return "Attacking";

		case DB.MarchData.MarchType.encamp:
			return "Encamping";

		case DB.MarchData.MarchType.gather:
			return "Gathering";
		case DB.MarchData.MarchType.scout:
			return "Scouting";

		default:
			return type.ToString();
		}
	}

	/// <summary>
	/// Title and progress text both show the raw state name, not a localized string.
	/// </summary>
	private string GetTitleInfo(DB.MarchData.MarchState state)
	{
		return state.ToString();
	}

	private string GetProgressState(DB.MarchData.MarchState state)
	{
		return state.ToString();
	}
	#endregion

	#region UI events
	/// <summary>
	/// Asks the march system to recall the march by id; does nothing if no record was loaded.
	/// </summary>
	public void PressCancleButton()
	{
		if (_marchData != null)
		{
			GameEngine.Instance.marchSystem.Recall(_marchId);
		}
	}

	/// <summary>
	/// Reads the record fresh from the march DB, instead of using the cached copy, before opening
	/// the speed-up popup.
	/// </summary>
	public void PressSpeedUpButton()
	{
		MarchSpeedUpPopup.Parameter param = new MarchSpeedUpPopup.Parameter();
		param.marchData = DB.DBManager.inst.DB_March.Get(_marchId);
		UI.UIManager.inst.OpenPopup("MarchSpeedUpPopup", param);
	}

	public void PressInfoButton()
	{
		MarchDetailPopUp.Parameter param = new MarchDetailPopUp.Parameter();
		param.marchId = _marchId;
		UI.UIManager.inst.OpenPopup("MarchDetailPopUp", param);
	}

	/// <summary>
	/// Works only in PVP mode with a loaded record. It closes the current dialog, then either opens
	/// the army circle on the moving troops or moves the map to the target location.
	/// </summary>
	public void PressGotoButton()
	{
		if (_marchData == null || GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.PVPMode)
			return;

		UI.UIManager.inst.CloseDlg(null);
		if (((int)_marchData.state & (int)GoTroopsState) > 0)
		{
			UI.UIManager.inst.OpenKingdomArmyCircle(_marchData.marchId, null);
		}
		else 
		{
			PVPSystem.Instance.Map.GotoLocation(_marchData.targetLocation, false);
		}
	}

	public void PressHeroButton()
	{
	}
	#endregion
}
