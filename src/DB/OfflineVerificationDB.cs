/*
 * Stores phone verification rows by uid, fed by server payloads through UpdateDatas and
 * RemoveDatas. Update decodes into an existing row or creates one through Add, and each row's
 * timestamp check decides whether a payload applies. The publish hooks run in a chain that ends in
 * an empty handler, and the class exposes no events, so nothing outside it hears of changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the phone verifications ("suspect"), keyed by uid.
	/// </summary>
	public class OfflineVerificationDB
	{
		Dictionary<long, OfflineVerificationData> _datas = new Dictionary<long, OfflineVerificationData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(OfflineVerificationData), _datas.Count);
		}

		void Publish_OnDataChanged(long uid, OfflineVerificationData data)
		{
		}


		void Publish_OnDataCreate(long uid, OfflineVerificationData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataUpdate(long uid, OfflineVerificationData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemove(long uid, OfflineVerificationData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemoved(long uid, OfflineVerificationData data)
		{
		}

		/// <summary>
		/// The row is decoded before its uid is known; a uid of 0 or one already stored drops the
		/// new row unannounced.
		/// </summary>
		bool Add(Hashtable properties, long updateTime)
		{
			OfflineVerificationData tmpData = new OfflineVerificationData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long uid = tmpData.uid;
			if (uid == default(long) || _datas.ContainsKey(uid))
				return false;
			_datas.Add(uid, tmpData);
			Publish_OnDataCreate(uid, tmpData);
			return true;
		}

		/// <summary>
		/// Refreshes the row the payload names, or adds it when it is new.
		/// </summary>
		public bool Update(object orgData, long updateTime)
		{
			Hashtable properties = orgData as Hashtable;
			if (properties == null)
				return false;

			long uid = OfflineVerificationData.GetKey(properties);
			// default(long) is 0, the value meaning the payload carries no uid.
			if (uid == default(long))
				return false;

			OfflineVerificationData data;
			// An unknown uid goes to Add, so the result then tells whether the row was stored.
			if (!_datas.TryGetValue(uid, out data))
				return Add(properties, updateTime);
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(uid, data);
			return true;
		}

		public void UpdateDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
			{
				// A single row may come without its list.
				if (orgDatas is Hashtable)
					Update(orgDatas, updateTime);
				return;
			}
			for (int i = 0, count = list.Count; i < count; ++i)
				Update(list[i], updateTime);
		}

		public bool Remove(long uid, long updateTime)
		{
			OfflineVerificationData data;
			// Fails when the uid is 0, unknown, or the row's timestamp check rejects updateTime;
			// the row is then kept.
			if (uid == default(long) || !_datas.TryGetValue(uid, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(uid, data);
			_datas.Remove(uid);
			Publish_OnDataRemoved(uid, data);
			return true;
		}

		/// <summary>
		/// The "del" list holds keys, or rows holding their key.
		/// </summary>
		public void RemoveDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			// Each element becomes a uid through the shared key helper; one yielding 0 is skipped
			// by Remove.
			for (int i = 0, count = list.Count; i < count; ++i)
				Remove(OfflineVerificationData.GetKey(list[i]), updateTime);
		}

		/// <summary>
		/// Returns null when no verification is stored for the uid.
		/// </summary>
		public OfflineVerificationData Get(long uid)
		{
			OfflineVerificationData data;
			_datas.TryGetValue(uid, out data);
			return data;
		}
	}
}
