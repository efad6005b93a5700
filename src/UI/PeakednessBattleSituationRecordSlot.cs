/*
 * Fills one line of the battle event log. The line is a UTC time prefix followed by a localized
 * sentence naming both alliances and the ore taken and left. A "rob" event uses the plundered text
 * in green, and a "robed" event uses the been-plundered text in red. Any other type keeps the
 * plundered text but is coloured red. A null log entry leaves the label unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI
{
	public class PeakednessBattleSituationRecordSlot : MonoBehaviour
	{
		[SerializeField]
		private UILabel _labelRecord;
		
		private PeakednessBattleGroupAllianceData _groupAllianceData;
		private PeakednessBattleGroupAllianceData.EventLogsData _eventLogsData;
		
		public void SetData(PeakednessBattleGroupAllianceData groupAllianceData, PeakednessBattleGroupAllianceData.EventLogsData eventLogsData)
		{
			_groupAllianceData = groupAllianceData;
			_eventLogsData = eventLogsData;
			
			UpdateUI();
		}
		
		private void UpdateUI()
		{
			if (null == _eventLogsData)
				return;
			
			string trans = "event_kingdom_conquest_plundered_description";
			Dictionary<string, string> parameter = new Dictionary<string, string>();
			// Placeholders 0 to 3 fill the localized text: this alliance's name with tag, the
			// opposing alliance, the ore amount, and the ore left.
			parameter.Add("0", _groupAllianceData.AllianceNameWithTag);
			parameter.Add("1", _eventLogsData.oppAllianceName);
			parameter.Add("2", _eventLogsData.oreAmount.ToString());
			parameter.Add("3", _eventLogsData.oreLeftAmount.ToString());
			
			if (_eventLogsData.eventType == "rob")
			{
				trans = "event_kingdom_conquest_plundered_description";
			}
			else if (_eventLogsData.eventType == "robed")
			{
				trans = "event_kingdom_conquest_been_plundered_description";
			}
			
			string content = I2.Loc.ScriptLocalization.GetWithPara(trans, parameter);
			
			_labelRecord.text = ColorConstant.FormatWithColor(Utils.FormatTimeToUTC(_eventLogsData.eventTime) + content, _eventLogsData.eventType == "rob" ? ColorConstant.Green : ColorConstant.Red);
		}
	}
}
