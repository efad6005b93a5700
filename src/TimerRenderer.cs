/*
 * Drives one HUD timer row for a march job. SetData binds a JobHandle, and OnUpdate then refreshes
 * the progress bar, clock, description, icon, bar color, buttons, dragon icons and super-rally VFX
 * from the job's JobEvent and its Hashtable data. Static helpers map each event to text, sprite,
 * progress, clock and color. A shared set of seven open-ended events shows a zero bar and the
 * target location instead of a countdown. The button handlers read marchId, marchData or rally_id
 * from the same Hashtable to open the speed-up popup, recall the march, open the rally detail
 * dialog, or send a troop or tile link to LinkerHub. m_VFX and m_VfxName are shared only by SetVFX
 * and DeleteVFX.
 */
using UnityEngine;
using System.Collections;
using DB;
using UI;

public partial class TimerRenderer : MonoBehaviour
{
	private const string VFX_PATH = "Prefab/VFX/";
	private const string VFX_NAME = "fx_super_mass";
	/// <summary>
	/// These states are combined with a bitwise OR and tested with a bitwise AND in OnGoto. A march
	/// in any of them is followed as a troop rather than through its target tile.
	/// </summary>
	private const MarchData.MarchState GOTO_TROOPS_STATE = MarchData.MarchState.ON_RETREAT_WAIT | MarchData.MarchState.ON_RETREAT_MARCH | MarchData.MarchState.ON_STAY;

	public UILabel m_Duration;
	public UILabel m_Description;
	public UISlider m_Progress;
	public UISprite m_Icon;
	public UISprite m_DragonIcon;
	public UISprite m_DragonPhantomIcon;
	public UIButton m_Return;
	public UIButton m_Speedup;
	public UIButton m_View;

	private JobHandle m_Job;
	private GameObject m_VFX;
	/// <summary>
	/// This holds the name of the attached effect. SetVFX compares against it so that repeated
	/// OnUpdate calls do not reload the same effect, and DeleteVFX clears it.
	/// </summary>
	private string m_VfxName = string.Empty;
	public JobHandle Job { get{ return m_Job; } }


	/// <summary>
	/// The bar starts at 0 and OnUpdate runs at once with the current server time, so the row is
	/// filled before the next external update.
	/// </summary>
	public void SetData (JobHandle job)
	{
		m_Job = job;
		m_Description.text = GetTimerDescription (m_Job);
		m_Progress.value = 0f;
		OnUpdate (NetServerTime.inst.ServerTimestamp);
	}

	public void OnSpeedup ()
	{
		Hashtable data = m_Job.Data as Hashtable;
		MarchSpeedUpPopup.Parameter evt = new MarchSpeedUpPopup.Parameter ();
		// The march id comes from the job's Hashtable and is resolved through DB_March, so the
		// popup receives the stored MarchData for that id.
		long marchId = Utils.TryParseLong (data, "marchId");
		evt.marchData = DBManager.inst.DB_March.Get (marchId);
		UIManager.inst.OpenPopup ("MarchSpeedUpPopup", evt);
	}

	public void OnReturn ()
	{
		UIManager.inst.CloseKingdomTouchCircle ();
		Hashtable data = m_Job.Data as Hashtable;
		// The recall uses the same marchId entry that OnSpeedup reads.
		long marchId = Utils.TryParseLong (data, "marchId");
		GameEngine.Instance.marchSystem.Recall (marchId);
	}

	public void OnView ()
	{
		// OnLoadData is subscribed before LoadDatas so it can fire when the data arrives. When
		// LoadDatas returns false, it is called directly instead.
		PlayerData.inst.allianceWarManager.loadDatasCallback += OnLoadData;
		bool ret = PlayerData.inst.allianceWarManager.LoadDatas ();
		if(!ret)
			OnLoadData();
	}

	private void OnLoadData()
	{
		// The rally id comes from marchData.rallyId when that entry is a MarchData, otherwise from
		// the rally_id entry. Only a non-zero id opens the dialog and unsubscribes the callback;
		// with a zero id the callback stays registered.
		long rallyId = 0;
		if (m_Job == null)
			return;
		Hashtable data = m_Job.Data as Hashtable;
		var marchData = data ["marchData"] as MarchData;
		if (marchData != null)
		{
			rallyId = marchData.rallyId;
		}
		else if (data.ContainsKey ("rally_id"))
		{
			rallyId = (long)data ["rally_id"];
		}
		if (rallyId != 0)
		{
			UIManager.inst.OpenDlg ("Alliance/AllianceRallyDetialDlg",
				new AllianceRallyDetailPopUp.Parameter () { data_id = rallyId },
				true, true, true);
			PlayerData.inst.allianceWarManager.loadDatasCallback -= OnLoadData;
		}
	}

	public void OnGoto()
	{
		Hashtable data = m_Job.Data as Hashtable;
		MarchData marchData = data ["marchData"] as MarchData;
		if (marchData != null)
		{
			// If any GOTO_TROOPS_STATE bit is set, the link targets the troop by marchId. In any
			// other state it targets the tile at targetLocation's K, X and Y.
			if ((marchData.state & GOTO_TROOPS_STATE) > 0)
			{
				LPTroop lPTroop = new LPTroop ();
				lPTroop.marchId = marchData.marchId;
				LinkerHub.Instance.LHGotoTroop (lPTroop);
			}
			else
			{
				LPTile lPTile = new LPTile ();
				lPTile.k = marchData.targetLocation.K;
				lPTile.x = marchData.targetLocation.X;
				lPTile.y = marchData.targetLocation.Y;
				LinkerHub.Instance.LHGotoTile (lPTile);
			}
		}
	}

	public void OnUpdate (int serverTimeStamp)
	{
		// The row keeps updating while the job is unfinished. It also keeps updating after the job
		// reports finished when the event is encamping, holding a wonder or holding an AC
		// building. Any other finished job shows a full bar, a zero clock and disabled buttons.
		if (!m_Job.IsFinished ()
		    || m_Job.GetJobEvent() == JobEvent.JOB_PVP_ENCAMPING
		    || m_Job.GetJobEvent () == JobEvent.JOB_PVP_HODING_WONDER
		    || m_Job.GetJobEvent () == JobEvent.JOB_PVP_HODING_AC_BUILDING) {
			m_Progress.value = GetTimerProgress (m_Job);
			m_Duration.text = GetTimerClock (m_Job);
			string newDesc = GetTimerDescription (m_Job);
			// An empty description or sprite name keeps the previous label text or sprite instead
			// of blanking it.
			m_Description.text = string.IsNullOrEmpty (newDesc) ? m_Description.text : newDesc;
			string newIconFileName = GetTimerSpriteName (m_Job);
			m_Icon.spriteName = string.IsNullOrEmpty (newIconFileName) ? m_Icon.spriteName : newIconFileName;
			RallyData rallyData = DBManager.inst.DB_Rally.Get (m_Job.RallyID);

			var data = m_Job.Data as Hashtable;
			bool isMegaDefense = false;
			if (data != null && data.ContainsKey("marchId"))
			{
				long marchId =0;
				// TryParse leaves marchId at 0 when the entry does not parse.
				long.TryParse(data["marchId"].ToString(), out marchId);
				isMegaDefense = SuperDefendPayload.Instance.IsSuperDefendMarch(marchId);
			}
			// The super VFX appears when the job's rally is a super rally or its march is a
			// SuperDefendPayload mega-defense march; otherwise it is removed. GetTimerColor
			// applies the same test to choose purple.
			if ((rallyData != null && rallyData.IsSuperRally()) || isMegaDefense)
				SetVFX (VFX_NAME);
			else
				DeleteVFX ();

			Color color;
			// GetTimerColor returns false when the job has no Hashtable data, and then the current
			// bar color stays.
			m_Progress.foregroundWidget.color = GetTimerColor (m_Job, out color) ? color : m_Progress.foregroundWidget.color;
			UpdateButtons ();
			UpdateDragonIcon();
		} else {
			m_Progress.value = 1;
			m_Duration.text = Utils.FormatTime (0, false, false, true);
			DisableButtons ();
		}
	}

	/// <summary>
	/// For each listed event, one of Return, Speedup or View is shown and enabled and the other two
	/// are hidden. Rally-type marches (rally_attack, gve_rally_attack, rab_rally_attack) get View,
	/// and other marching or returning marches get Speedup. Occupying events and reinforcing get
	/// Return, and waiting for a rally gets View. Staying disables all three without hiding them. A
	/// marching or returning job whose marchData entry is missing, and any unlisted event, leaves
	/// the buttons as they were.
	/// </summary>
	void UpdateButtons () {
		switch (m_Job.GetJobEvent ()) {
		case JobEvent.JOB_PVP_MARCHING:
		case JobEvent.JOB_PVP_RETURNING:
			Hashtable data = m_Job.Data as Hashtable;
			MarchData marchData = data ["marchData"] as MarchData;
			if (marchData != null) {
				switch (marchData.type) {
				case MarchData.MarchType.rally_attack:
				case MarchData.MarchType.gve_rally_attack:
				case MarchData.MarchType.rab_rally_attack:
					m_Return.gameObject.SetActive (false);
					m_Speedup.gameObject.SetActive (false);
					m_View.gameObject.SetActive (true);
					m_View.isEnabled = true;
					break;
				default:
					m_Return.gameObject.SetActive (false);
					m_Speedup.gameObject.SetActive (true);
					m_View.gameObject.SetActive (false);
					m_Speedup.isEnabled = true;
					break;
				}
			}
			break;

		case JobEvent.JOB_PVP_GATHERING:
		case JobEvent.JOB_PVP_ENCAMPING:
		case JobEvent.JOB_PVP_HODING_WONDER:
		case JobEvent.JOB_PVP_DEFENDING_FORTRESS:
		case JobEvent.JOB_PVP_DEMOLISHING_FORTRESS:
		case JobEvent.JOB_PVP_BUILDING:
		case JobEvent.JOB_PVP_DIGGING:
		case JobEvent.JOB_PVP_HODING_AC_BUILDING:
			m_Return.gameObject.SetActive (true);
			m_Speedup.gameObject.SetActive (false);
			m_View.gameObject.SetActive (false);
			m_Return.isEnabled = true;
			break;

		case JobEvent.JOB_PVP_WAIT_RALLY:
			m_Return.gameObject.SetActive (false);
			m_Speedup.gameObject.SetActive (false);
			m_View.gameObject.SetActive (true);
			m_View.isEnabled = true;
			break;

		case JobEvent.JOB_PVP_REINFORCING:
			m_Return.gameObject.SetActive (true);
			m_Speedup.gameObject.SetActive (false);
			m_View.gameObject.SetActive (false);
			m_Return.isEnabled = true;
			break;

		case JobEvent.JOB_PVP_STAY:
			DisableButtons ();
			break;
		}
	}

	void DisableButtons ()
	{
		// Only isEnabled changes here; the visibility set by UpdateButtons stays.
		m_Return.isEnabled = false;
		m_Speedup.isEnabled = false;
		m_View.isEnabled = false;
	}

	static float GetTimerProgress (JobHandle job)
	{
		// The seven open-ended events return 0 for an empty bar. Otherwise progress is elapsed
		// time over duration: duration 600 with 150 left gives 450 / 600 = 0.75, and a negative
		// left time gives 1.
		long duration = job.Duration ();
		long leftTime = job.LeftTime ();
		long elapsedTime = duration - leftTime;
		if (job.GetJobEvent () == JobEvent.JOB_PVP_ENCAMPING
		    || job.GetJobEvent () == JobEvent.JOB_PVP_BUILDING
		    || job.GetJobEvent () == JobEvent.JOB_PVP_HODING_WONDER
		    || job.GetJobEvent () == JobEvent.JOB_PVP_HODING_AC_BUILDING
		    || job.GetJobEvent () == JobEvent.JOB_PVP_REINFORCING
		    || job.GetJobEvent () == JobEvent.JOB_PVP_DEFENDING_FORTRESS
		    || job.GetJobEvent () == JobEvent.JOB_PVP_DEMOLISHING_FORTRESS)
			return 0;

		return leftTime >= 0 ? elapsedTime / (float)duration : 1;
	}

	/// <summary>
	/// Returns localized status text for the row. It returns an empty string for an unlisted event
	/// or when job tests false, and OnUpdate then keeps the old text.
	/// </summary>
	static string GetTimerDescription (JobHandle job)
	{
		if (job) {
			switch (job.GetJobEvent ()) {
			case JobEvent.JOB_PVP_MARCHING:
				{
					Hashtable data = job.Data as Hashtable;
					MarchData marchData = data ["marchData"] as MarchData;
					// A marching job shows "To " followed by the target's short location string.
					return "To " + marchData.targetLocation.ToShortString ();
				}
			case JobEvent.JOB_PVP_RETURNING:
				return Utils.XLAT ("time_bar_uppercase_returning");

			case JobEvent.JOB_PVP_GATHERING:
				return Utils.XLAT ("time_bar_uppercase_gathering");

			case JobEvent.JOB_PVP_ENCAMPING:
				return Utils.XLAT ("time_bar_uppercase_encamping");

			case JobEvent.JOB_PVP_DIGGING:
				return Utils.XLAT ("time_bar_uppercase_digging");

			case JobEvent.JOB_PVP_BUILDING:
				return Utils.XLAT ("time_bar_uppercase_building");
			case JobEvent.JOB_PVP_HODING_AC_BUILDING:
				{
					Hashtable data = job.Data as Hashtable;
					MarchData marchData = data ["marchData"] as MarchData;
					if (marchData != null)
					{
						var isMegaDefense = marchData.IsSuperDefend();
						// A target alliance that differs from the player's AcAllianceId uses the
						// timer_bar_looping_mineral text, and the player's own uses
						// timer_bar_defending_mineral. A mega-defense march appends the
						// in-progress suffix, and a missing marchData entry gives an empty string.
						if(marchData.targetAllianceId != PlayerData.inst.userData.AcAllianceId)
						{
							if(isMegaDefense)
							{
								return Utils.XLAT ("timer_bar_looping_mineral") + Utils.XLAT ("march_mega_defense_in_progress_name");
							}
							return Utils.XLAT ("timer_bar_looping_mineral");
						}
						else{
							if(isMegaDefense)
							{
								return Utils.XLAT ("timer_bar_defending_mineral") + Utils.XLAT ("march_mega_defense_in_progress_name");
							}
							return Utils.XLAT ("timer_bar_defending_mineral");
						}

					}
					return string.Empty;
				}
			case JobEvent.JOB_PVP_HODING_WONDER:
				Hashtable d = job.Data as Hashtable;
				if (d!=null)
				{
					bool isMegaDefense = false;
					if (d.ContainsKey("marchId"))
					{
						long marchId =0;
						long.TryParse(d["marchId"].ToString(), out marchId);
						isMegaDefense = SuperDefendPayload.Instance.IsSuperDefendMarch(marchId);
						if (isMegaDefense)
							return Utils.XLAT ("time_bar_uppercase_capturing") + Utils.XLAT("march_mega_defense_in_progress_name");
					}
				}
				return Utils.XLAT ("time_bar_uppercase_capturing");

			case JobEvent.JOB_PVP_WAIT_RALLY:
				{
					var jobData = job.Data as Hashtable;
					// A positive rally_id whose rally has subtype TYPE_RALLY_SUPER shows the
					// mega-rally text. A missing, unparsable or non-positive id, or any other
					// rally, shows the plain rally text.
					if (jobData != null && jobData.ContainsKey ("rally_id") && jobData ["rally_id"] != null) {
						var rallyId = jobData ["rally_id"].ToString ();
						long lRallyId = 0;
						long.TryParse (rallyId, out lRallyId);
						if (lRallyId > 0) {
							var rallyData = DBManager.inst.DB_Rally.Get (lRallyId);
							if (rallyData != null && rallyData.subtype == RallyData.RallySubType.TYPE_RALLY_SUPER) {
								return Utils.XLAT ("march_mega_rally_in_progress_name");
							}
						}
					}
					return Utils.XLAT ("time_bar_uppercase_rally");
				}
			case JobEvent.JOB_PVP_REINFORCING:
				return Utils.XLAT ("time_bar_uppercase_reinforcing");

			case JobEvent.JOB_PVP_DEFENDING_FORTRESS:
				// With a fortress entry, the text follows that AllianceFortressData's State. If
				// the entry is not an AllianceFortressData, the text follows the player's alliance
				// temple state instead. Defending, building and repairing each map to their own
				// text, with the mega-defense suffix added for such marches; string.Format("{0}",
				// x) just yields x. A missing fortress key, any other state or a null temple falls
				// back to the garrisoned text.
				var jobData2 = job.Data as Hashtable;
				if (jobData2 != null && jobData2.ContainsKey ("fortress"))
				{
					var fortressData = jobData2 ["fortress"] as AllianceFortressData;
					bool isMegaDefense = false;
					if (jobData2.ContainsKey("marchId"))
					{
						long marchId =0;
						long.TryParse(jobData2["marchId"].ToString(), out marchId);
						isMegaDefense = SuperDefendPayload.Instance.IsSuperDefendMarch(marchId);
					}
					var defenseString = string.Empty;
					var superDefenseString = "march_mega_defense_in_progress_name";
					if (fortressData != null) {
						switch (fortressData.State) {
						case "defending":
							defenseString = Utils.XLAT ("time_bar_uppercase_garrisoned");
							return (isMegaDefense ? (defenseString + string.Format("{0}",Utils.XLAT(superDefenseString))):defenseString);
						case "building":
							defenseString = Utils.XLAT ("time_bar_uppercase_building");
							return (isMegaDefense ? (defenseString + string.Format("{0}",Utils.XLAT(superDefenseString))):defenseString);
						case "repairing":
							defenseString = Utils.XLAT ("time_bar_uppercase_repairing");
							return (isMegaDefense ? (defenseString + string.Format("{0}",Utils.XLAT(superDefenseString))):defenseString);

						default:
							break;
						}
					} else {
						var temple = DBManager.inst.DB_AllianceTemple.GetMyAllianceTempleData ();
						if (temple != null) {
							switch (temple.State) {
							case "defending":
								defenseString = Utils.XLAT ("time_bar_uppercase_garrisoned");
								return (isMegaDefense ? (defenseString + string.Format("{0}",Utils.XLAT(superDefenseString))):defenseString);

							case "building":
								defenseString = Utils.XLAT ("time_bar_uppercase_building");
								return (isMegaDefense ? (defenseString + string.Format("{0}",Utils.XLAT(superDefenseString))):defenseString);

							case "repairing":
								defenseString = Utils.XLAT ("time_bar_uppercase_repairing");
								return (isMegaDefense ? (defenseString + string.Format("{0}",Utils.XLAT(superDefenseString))):defenseString);
							}
						}
					}
				}
				return Utils.XLAT ("time_bar_uppercase_garrisoned");

			case JobEvent.JOB_PVP_DEMOLISHING_FORTRESS:
				var data3 = job.Data as Hashtable;
				if ( data3 != null )
				{
					bool isMegaDefense = false;
					if (data3.ContainsKey("marchId"))
					{
						long marchId =0;
						long.TryParse(data3["marchId"].ToString(), out marchId);
						isMegaDefense = SuperDefendPayload.Instance.IsSuperDefendMarch(marchId);
						if (isMegaDefense)
							return Utils.XLAT ("time_bar_uppercase_demolishing") + Utils.XLAT("march_mega_defense_in_progress_name");
					}

				}
				return Utils.XLAT ("time_bar_uppercase_demolishing");
			}
		}
		return string.Empty;
	}

	static string GetTimerSpriteName (JobHandle job)
	{
		// A marching job picks the trading or reinforcing icon by march type, and the marching
		// icon for any other type. Digging shares the encamping icon, and reinforcing, fortress
		// and building events share the reinforcing icon.
		switch (job.GetJobEvent ()) {
		case JobEvent.JOB_PVP_MARCHING:
			{
				Hashtable data = job.Data as Hashtable;
				MarchData marchData = data ["marchData"] as MarchData;
				switch (marchData.type) {
				case MarchData.MarchType.trade: return "icon_hud_trading";
				case MarchData.MarchType.reinforce: return "icon_hud_reinforcing";
				default: return "icon_hud_marching";
				}
			}
		case JobEvent.JOB_PVP_RETURNING:
			return "icon_hud_returning";

		case JobEvent.JOB_PVP_GATHERING:
			return "icon_hud_gathering";

		case JobEvent.JOB_PVP_ENCAMPING:
		case JobEvent.JOB_PVP_DIGGING:
			return "icon_hud_encamping";

		case JobEvent.JOB_PVP_HODING_WONDER:
			return "icon_hud_mini_wonder";

		case JobEvent.JOB_PVP_HODING_AC_BUILDING:
			{
				Hashtable data = job.Data as Hashtable;
				MarchData marchData = data ["marchData"] as MarchData;
				if (marchData != null)
				{
					if(marchData.targetAllianceId != PlayerData.inst.userData.AcAllianceId)
						return "icon_alliancewar_grabore";
					else
						return "icon_alliancewar_guardores";
				}
				return "icon_hud_marching";
			}

		case JobEvent.JOB_PVP_WAIT_RALLY:
			// The sprite choice uses job.RallyID, while the description reads the rally_id entry
			// of the data.
			RallyData rallyData = DBManager.inst.DB_Rally.Get (job.RallyID);
			if(rallyData!=null && rallyData.IsSuperRally())
				return "icon_hud_super_rallying";
			else
				return "icon_hud_rallying";

		case JobEvent.JOB_PVP_REINFORCING:
		case JobEvent.JOB_PVP_DEFENDING_FORTRESS:
		case JobEvent.JOB_PVP_DEMOLISHING_FORTRESS:
		case JobEvent.JOB_PVP_BUILDING:
			return "icon_hud_reinforcing";
		}

		return string.Empty;
	}

	static string GetTimerClock (JobHandle job)
	{
		// The same seven events that get zero progress show the march target's short location.
		// Every other event formats LeftTime as a clock.
		if (job.GetJobEvent () == JobEvent.JOB_PVP_ENCAMPING
		    || job.GetJobEvent () == JobEvent.JOB_PVP_BUILDING
		    || job.GetJobEvent () == JobEvent.JOB_PVP_HODING_WONDER
		    || job.GetJobEvent () == JobEvent.JOB_PVP_HODING_AC_BUILDING
		    || job.GetJobEvent () == JobEvent.JOB_PVP_REINFORCING
		    || job.GetJobEvent () == JobEvent.JOB_PVP_DEFENDING_FORTRESS
		    || job.GetJobEvent () == JobEvent.JOB_PVP_DEMOLISHING_FORTRESS) {
			Hashtable data = job.Data as Hashtable;
			MarchData marchData = data ["marchData"] as MarchData;
			return marchData.targetLocation.ToShortString ();
		} else {
			return Utils.FormatTime (job.LeftTime (), false, false, true);
		}
	}
	/// <summary>
	/// Purple for a super rally or a mega-defense march (the rows that show the VFX), blue for any
	/// other job that carries data; false for a job without data.
	/// </summary>
	static bool GetTimerColor (JobHandle job, out Color color)
	{
		color = new Color32 (41, 202, 255, 255);
		Hashtable data = job.Data as Hashtable;
		if (data == null)
			return false;
		RallyData rallyData = DBManager.inst.DB_Rally.Get (job.RallyID);
		long marchId = 0;
		if (data.ContainsKey ("marchId"))
			long.TryParse (data ["marchId"].ToString (), out marchId);
		// marchId stays 0 when the entry is absent or unparsable, and the `marchId > 0` check then
		// skips the SuperDefendPayload lookup.
		if ((rallyData != null && rallyData.IsSuperRally ()) || (marchId > 0 && SuperDefendPayload.Instance.IsSuperDefendMarch (marchId)))
			color = new Color32 (116, 94, 255, 255);
		return true;
	}

	static MarchData GetMarchDataByJob(JobHandle job)
	{
		// Returns null when the job has no Hashtable, or when the marchData entry is absent or not
		// a MarchData.
		Hashtable data = job.Data as Hashtable;
		if (data == null)
			return null;
		MarchData marchData = data ["marchData"] as MarchData;
		return marchData;
	}
	static bool IsDragonIn(MarchData marchData)
	{
		return marchData.withDragon && !marchData.dragon.isPhantom;
	}
	static bool IsDragonPhantomIn(MarchData marchData)
	{
		return marchData.withDragon && marchData.dragon.isPhantom;
	}
	void UpdateDragonIcon()
	{
		MarchData marchData = GetMarchDataByJob(m_Job);
		// The two icons are mutually exclusive: a real dragon shows m_DragonIcon, a phantom shows
		// m_DragonPhantomIcon, and neither shows without withDragon or marchData.
		m_DragonIcon.gameObject.SetActive(marchData != null && IsDragonIn(marchData));
		m_DragonPhantomIcon.gameObject.SetActive(marchData != null && IsDragonPhantomIn(marchData));
	}

	void SetVFX(string vfxName)
	{
		// The name is recorded before loading, so a later call with the same name does nothing
		// whether or not the load succeeded.
		if (m_VfxName != vfxName)
		{
			DeleteVFX ();
			m_VfxName = vfxName;
			m_VFX = AssetManager.Instance.HandyLoad(VFX_PATH+vfxName, typeof(GameObject)) as GameObject;
			if (m_VFX)
			{
				// The loaded asset reference is replaced by the scene copy, so DeleteVFX destroys
				// the copy and not the asset. The copy sits on the row icon at zero offset and
				// unit scale.
				m_VFX = GameObject.Instantiate(m_VFX);
				m_VFX.transform.parent = m_Icon.transform;
				m_VFX.transform.localPosition = Vector3.zero;
				m_VFX.transform.localScale = Vector3.one;
			}
		}
	}
	void DeleteVFX()
	{
		// Clearing the name lets the next SetVFX rebuild the effect, even under the same name.
		m_VfxName =  string.Empty;
		if (m_VFX != null)
		{
			Destroy(m_VFX);
			m_VFX = null;
		}
	}
}
