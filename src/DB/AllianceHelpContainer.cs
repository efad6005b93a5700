using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// An alliance's open help requests. The server's "alliance_help" rows carry their alliance id
	/// and are routed to that alliance; accessible turns true once the alliance's requests arrived.
	/// </summary>
	public class AllianceHelpContainer
	{
		public Dictionary<AllianceHelpData.Identifier, AllianceHelpData> datas = new Dictionary<AllianceHelpData.Identifier, AllianceHelpData>();
		public bool accessible;

		public AllianceHelpData Get(long allianceId, long uid, long jobId)
		{
			AllianceHelpData data;
			datas.TryGetValue(new AllianceHelpData.Identifier(allianceId, uid, jobId), out data);
			return data;
		}

		/// <summary>
		/// Requests of other members that the local player can still help with.
		/// </summary>
		public int GetValidHelpCount()
		{
			int count = 0;
			long uid = PlayerData.inst.uid;
			foreach (AllianceHelpData help in datas.Values)
			{
				if (help.identifier.uid != uid && help.helpAvailable > 0 && !help.FindMyLog(uid))
					++count;
			}
			return count;
		}

		static AllianceHelpContainer Of(Hashtable row)
		{
			long allianceId = 0;
			DatabaseTools.UpdateData(row, AllianceHelpData.Params.ALLIANCE_ID, ref allianceId);
			AllianceData alliance = DBManager.inst.DB_Alliance.Get(allianceId);
			return alliance != null ? alliance.helps : null;
		}

		public static void UpdateDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				AllianceHelpContainer container = Of(row);
				if (container == null)
					continue;
				container.accessible = true;
				AllianceHelpData.Identifier id = AllianceHelpData.GetIdentifier(row);
				AllianceHelpData data;
				if (!container.datas.TryGetValue(id, out data))
				{
					data = new AllianceHelpData();
					container.datas[id] = data;
				}
				data.Decode(row, updateTime);
			}
		}

		/// <summary>
		/// The "del" list holds {"alliance_id", "uid", "job_id"} rows.
		/// </summary>
		public static void RemoveDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				AllianceHelpContainer container = Of(row);
				if (container == null)
					continue;
				AllianceHelpData.Identifier id = AllianceHelpData.GetIdentifier(row);
				AllianceHelpData data;
				if (container.datas.TryGetValue(id, out data) && data.CheckUpdateTime(updateTime))
					container.datas.Remove(id);
			}
		}
	}
}
