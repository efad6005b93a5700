using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the kingdom bosses the server reports ("world_boss"), keyed by boss id.
	/// </summary>
	public class KingdomBossDB
	{
		Dictionary<long, KingdomBossData> _datas = new Dictionary<long, KingdomBossData>();

		public event Action<long> onDataChanged;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(KingdomBossData), _datas.Count);
		}

		void Publish_OnDataChanged(long bossId, KingdomBossData data)
		{
			if (onDataChanged != null)
				onDataChanged(bossId);
		}


		void Publish_OnDataCreate(long bossId, KingdomBossData data)
		{
			Publish_OnDataChanged(bossId, data);
		}

		void Publish_OnDataUpdate(long bossId, KingdomBossData data)
		{
			Publish_OnDataChanged(bossId, data);
		}

		void Publish_OnDataRemove(long bossId, KingdomBossData data)
		{
			Publish_OnDataChanged(bossId, data);
		}

		void Publish_OnDataRemoved(long bossId, KingdomBossData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			KingdomBossData tmpData = new KingdomBossData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long bossId = tmpData.bossId;
			if (bossId == default(long) || _datas.ContainsKey(bossId))
				return false;
			_datas.Add(bossId, tmpData);
			Publish_OnDataCreate(bossId, tmpData);
			return true;
		}

		/// <summary>
		/// Refreshes the row the payload names, or adds it when it is new. A row sent again counts as an
		/// update even when it is unchanged: the world boss event takes its boss from that update.
		/// </summary>
		public bool Update(object orgData, long updateTime)
		{
			Hashtable properties = orgData as Hashtable;
			if (properties == null)
				return false;

			long bossId = KingdomBossData.GetKey(properties);
			if (bossId == default(long))
				return false;

			KingdomBossData data;
			if (!_datas.TryGetValue(bossId, out data))
				return Add(properties, updateTime);
			if (!data.CheckUpdateTime(updateTime))
				return false;
			data.Decode(properties, updateTime);
			Publish_OnDataUpdate(bossId, data);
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

		public bool Remove(long bossId, long updateTime)
		{
			KingdomBossData data;
			if (bossId == default(long) || !_datas.TryGetValue(bossId, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			Publish_OnDataRemove(bossId, data);
			_datas.Remove(bossId);
			Publish_OnDataRemoved(bossId, data);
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
			for (int i = 0, count = list.Count; i < count; ++i)
				Remove(KingdomBossData.GetKey(list[i]), updateTime);
		}

		public KingdomBossData Get(long bossId)
		{
			KingdomBossData data;
			_datas.TryGetValue(bossId, out data);
			return data;
		}
	}
}
