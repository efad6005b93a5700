/*
 * Keeps one alliance's members by uid and applies the server's roster lists to the right alliance.
 * The static UpdateDatas and RemoveDatas read each row's alliance id through Of. They then hand
 * the row to that alliance's own container, whose Update and Remove raise the create, update and
 * removed events. Rows whose alliance is not found in DB_Alliance are dropped without notice.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// An alliance's roster keyed by uid. The server's "alliance_roster" rows carry their alliance id
	/// and are routed to that alliance's roster.
	/// </summary>
	public class AllianceMembersContainer
	{
		public Dictionary<long, AllianceMemberData> datas = new Dictionary<long, AllianceMemberData>();

		public event Action<AllianceMemberData> onDataCreate;
		public event Action<AllianceMemberData> onDataUpdate;
		public event Action<AllianceMemberData> onDataRemoved;

		public AllianceMemberData Get(long uid)
		{
			AllianceMemberData data;
			datas.TryGetValue(uid, out data);
			return data;
		}

		bool Update(Hashtable row, long updateTime)
		{
			long uid = 0;
			DatabaseTools.UpdateData(row, AllianceMemberData.Params.UID, ref uid);
			// A row without a uid cannot be keyed, so it is ignored.
			if (uid == 0)
				return false;
			AllianceMemberData data;
			if (datas.TryGetValue(uid, out data))
			{
				// An existing member raises onDataUpdate only when Decode accepts the row and
				// reports a change.
				if (!data.Decode(row, updateTime))
					return false;
				if (onDataUpdate != null)
					onDataUpdate(data);
				return true;
			}
			// A new member is decoded before it is stored, so a row that Decode refuses never
			// enters datas and raises no event.
			data = new AllianceMemberData();
			if (!data.Decode(row, updateTime))
				return false;
			datas.Add(uid, data);
			if (onDataCreate != null)
				onDataCreate(data);
			return true;
		}

		bool Remove(long uid, long updateTime)
		{
			AllianceMemberData data;
			// The removal is skipped when the uid is unknown or CheckUpdateTime refuses this
			// updateTime.
			if (!datas.TryGetValue(uid, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// The entry leaves datas before onDataRemoved fires, so handlers already see the
			// member gone.
			datas.Remove(uid);
			if (onDataRemoved != null)
				onDataRemoved(data);
			return true;
		}

		static AllianceMembersContainer Of(Hashtable row)
		{
			long allianceId = 0;
			DatabaseTools.UpdateData(row, AllianceMemberData.Params.ALLIANCE_ID, ref allianceId);
			AllianceData alliance = DBManager.inst.DB_Alliance.Get(allianceId);
			// Null when the row names no alliance, or names one that DB_Alliance does not hold.
			return alliance != null ? alliance.members : null;
		}

		public static void UpdateDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				AllianceMembersContainer members = Of(row);
				if (members != null)
					members.Update(row, updateTime);
			}
		}

		/// <summary>
		/// The "del" list holds {"alliance_id", "uid"} rows.
		/// </summary>
		public static void RemoveDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				AllianceMembersContainer members = Of(row);
				if (members != null)
					members.Remove(DatabaseTools.GetKey(row, AllianceMemberData.Params.UID), updateTime);
			}
		}
	}
}
