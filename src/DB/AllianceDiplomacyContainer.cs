/*
 * Routes "alliance_diplomacy" rows to the relations container of the alliance each row names,
 * found through DBManager's alliance store. Inside that container, rows are keyed by the opposite
 * alliance's id. Rows for alliances the client does not hold are dropped.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// An alliance's relations keyed by the other alliance's id. The server's
	/// "alliance_diplomacy" rows carry their alliance id and are routed to that alliance.
	/// </summary>
	public class AllianceDiplomacyContainer
	{
		public Dictionary<long, AllianceDiplomacyData> datas = new Dictionary<long, AllianceDiplomacyData>();

		public AllianceDiplomacyData Get(long oppAllianceId)
		{
			AllianceDiplomacyData data;
			datas.TryGetValue(oppAllianceId, out data);
			return data;
		}

		/// <summary>
		/// Returns null when no alliance with the row's alliance_id is loaded, which makes both
		/// static methods skip that row.
		/// </summary>
		static AllianceDiplomacyContainer Of(Hashtable row)
		{
			long allianceId = 0;
			DatabaseTools.UpdateData(row, AllianceDiplomacyData.Params.ALLIANCE_ID, ref allianceId);
			AllianceData alliance = DBManager.inst.DB_Alliance.Get(allianceId);
			return alliance != null ? alliance.diplomacy : null;
		}

		public static void UpdateDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				AllianceDiplomacyContainer container = Of(row);
				if (container == null)
					continue;
				long oppId = DatabaseTools.GetKey(row, AllianceDiplomacyData.Params.OPP_ALLIANCE_ID);
				// A row without an opposite id is skipped, so nothing is filed under 0.
				if (oppId == 0)
					continue;
				AllianceDiplomacyData data = container.Get(oppId);
				if (data == null)
				{
					// The new entry is stored before Decode runs, so it stays in the container
					// whatever Decode returns.
					data = new AllianceDiplomacyData();
					container.datas[oppId] = data;
				}
				data.Decode(row, updateTime);
			}
		}

		/// <summary>
		/// The "del" list holds {"alliance_id", "opp_alliance_id"} rows.
		/// </summary>
		public static void RemoveDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				AllianceDiplomacyContainer container = Of(row);
				if (container == null)
					continue;
				long oppId = DatabaseTools.GetKey(row, AllianceDiplomacyData.Params.OPP_ALLIANCE_ID);
				AllianceDiplomacyData data = container.Get(oppId);
				// The entry is removed only if CheckUpdateTime accepts the delete's time, and a
				// missing entry is ignored.
				if (data != null && data.CheckUpdateTime(updateTime))
					container.datas.Remove(oppId);
			}
		}
	}
}
