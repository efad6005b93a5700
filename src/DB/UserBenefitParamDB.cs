using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the players' kingdom buff counters ("user_benefit_param"), keyed by uid; after
	/// MarkDataDirty the next TryUpdateFromServer asks the server again.
	/// </summary>
	public class UserBenefitParamDB
	{
		Dictionary<long, UserBenefitParamData> _datas = new Dictionary<long, UserBenefitParamData>();
		bool _dirty = true;


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(UserBenefitParamData), _datas.Count);
		}

		void Publish_OnDataChanged(long uid, UserBenefitParamData data)
		{
		}


		void Publish_OnDataCreate(long uid, UserBenefitParamData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataUpdate(long uid, UserBenefitParamData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemove(long uid, UserBenefitParamData data)
		{
			Publish_OnDataChanged(uid, data);
		}

		void Publish_OnDataRemoved(long uid, UserBenefitParamData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			UserBenefitParamData tmpData = new UserBenefitParamData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long uid = tmpData.Uid;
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

			long uid = UserBenefitParamData.GetKey(properties);
			if (uid == default(long))
				return false;

			UserBenefitParamData data;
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
			UserBenefitParamData data;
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
			for (int i = 0, count = list.Count; i < count; ++i)
				Remove(UserBenefitParamData.GetKey(list[i]), updateTime);
		}

		public UserBenefitParamData Get(long uid)
		{
			UserBenefitParamData data;
			_datas.TryGetValue(uid, out data);
			return data;
		}

		/// <summary>
		/// The counters changed on the server; the next TryUpdateFromServer reloads them.
		/// </summary>
		public void MarkDataDirty()
		{
			_dirty = true;
		}

		/// <summary>
		/// Reloads the counters when they are marked dirty with the player's benefits load (the reply's
		/// "user_benefit_param" rows reach this table through DBManager), then calls back; calls back at
		/// once when they are current.
		/// </summary>
		public void TryUpdateFromServer(Action<bool, object> callback)
		{
			if (!_dirty)
			{
				if (callback != null)
					callback(true, null);
				return;
			}
			Hashtable postData = new Hashtable();
			postData["uid"] = PlayerData.inst.uid;
			postData["city_id"] = PlayerData.inst.cityId;
			MessageHub.inst.GetPortByAction(PortType.PLAYER_BENEFIT_LOAD).SendRequest(postData, (bool result, object data) =>
			{
				if (result)
					_dirty = false;
				if (callback != null)
					callback(result, data);
			}, false);
		}
	}
}
