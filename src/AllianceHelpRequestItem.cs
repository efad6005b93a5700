/*
 * Fills one help-request row. It shows the requester's name and portrait, a localized description
 * of the job being helped, and the help count as text and as a progress bar. GetTaskString reads
 * the job type from the request's trace table. It builds the description from building, research
 * or equipment config, or returns an empty string for other job types.
 */
using DB;
using System.Collections;
using UI;
using UnityEngine;
using I2.Loc;

public class AllianceHelpRequestItem : MonoBehaviour 
{
	public UITexture m_RankIcon;
	public UILabel m_PlayerName;
	public UILabel m_TaskLabel;
	public UILabel m_HelpCountLabel;
	public UIProgressBar m_ProgressBar;

	AllianceHelpData m_AllianceHelpData = null;

	public void SetDetails(AllianceHelpData help)
	{
		m_AllianceHelpData = help;
		// A null request leaves every label unchanged.
		if (m_AllianceHelpData == null) 
		{
			return;
		}

		//Fill player data
		UserData ud = DBManager.inst.DB_User.Get (help.identifier.uid);
		if (ud != null) {
			m_PlayerName.text = ud.userName;
			CustomIconLoader.Instance.requestCustomIcon (m_RankIcon, ud.PortraitIconPath, ud.Icon);
			LordTitlePayload.Instance.ApplyUserAvator(m_RankIcon, ud.LordTitle);
		} else {
			D.error ("[AllianceHelpRequestItem]SetDetails: Bad user data!");
			m_PlayerName.text = string.Empty;
		}

		//Build Task
		m_TaskLabel.text = GetTaskString (help.trace);
		
		//Current helps
		int count = help.GetLogCount ();
		// The total is the available helps plus the helps logged. With 3 logged and 2 available
		// the label reads "3/5" and the bar is 0.6.
		long availabe = help.helpAvailable + count;
		m_HelpCountLabel.text = string.Format ("{0}/{1}", count, availabe);
		m_ProgressBar.value = count / (float)availabe;
	}

	private string GetTaskString(Hashtable ht)
	{
		// A trace without event_type logs an error and gives an empty description.
		if (ht == null || !ht.ContainsKey ("event_type"))
		{
			Debug.LogError (string.Format ("[AllianceHelpRequestItem]GetTaskString: missing event_type! <{0}>", m_AllianceHelpData.identifier.ToString ()));
			return string.Empty;
		}

		int job_type = 0;
		// An unparsable event_type leaves job_type at 0.
		int.TryParse (ht ["event_type"].ToString (), out job_type);

		JobEvent job = (JobEvent)job_type;
		switch(job)
		{
		case JobEvent.JOB_BUILDING_CONSTRUCTION:
			{
				long building_id = 0;
				long.TryParse (ht ["building_internal_id"].ToString (), out building_id);
				BuildingInfo building = ConfigManager.inst.DB_Building.GetData (building_id);
				// Construction shows the building's current level plus 1; demolition, below, shows
				// the current level.
				return string.Format (ScriptLocalization.Get ("alliance_help_uppercase_build_description", true), building.Building_Lvl + 1, ScriptLocalization.Get (building.Building_LOC_ID, true));
			}
		case JobEvent.JOB_BUILDING_DECONSTRUCTION:
			{
				long building_id = 0;
				long.TryParse (ht ["building_internal_id"].ToString (), out building_id);
				BuildingInfo building = ConfigManager.inst.DB_Building.GetData (building_id);			
				return string.Format (ScriptLocalization.Get ("alliance_help_uppercase_demolish_description", true), building.Building_Lvl, ScriptLocalization.Get (building.Building_LOC_ID, true));
			}
		case JobEvent.JOB_RESEARCH:
			{
				long tech_id = 0;
				long.TryParse (ht ["research_id"].ToString (), out tech_id);
				var techLvl = ResearchManager.inst.GetTechLevel(tech_id);
				return string.Format (ScriptLocalization.Get ("alliance_help_uppercase_research_description", true),techLvl.Level, ScriptLocalization.Get (techLvl.Name, true));
			}
		case JobEvent.JOB_HEALING_TROOPS:
			{
				return ScriptLocalization.Get ("alliance_help_uppercase_heal_description", true);
			}
		case JobEvent.JOB_FORGE:
		{
			long entryId = Utils.TryParseLong(ht, "equip_id");
			// Hero forging and dragon-knight forging share the description text but read equipment
			// config from different bags.
			var forge = ConfigManager.inst.GetEquipmentMain(BagType.Hero);
			ConfigEquipmentMainInfo main = forge.GetData(entryId);
			return string.Format (ScriptLocalization.Get ("alliance_help_uppercase_forge_description", true), main.LocName);
		}
		case JobEvent.JOB_DK_FORGE:
			long entryId2 = Utils.TryParseLong(ht, "equip_id");
			var forge2 = ConfigManager.inst.GetEquipmentMain(BagType.DragonKnight);
			ConfigEquipmentMainInfo main2 = forge2.GetData(entryId2);
			return string.Format (ScriptLocalization.Get ("alliance_help_uppercase_forge_description", true), main2.LocName);
			default:
				return string.Empty;
		}
	}
}
