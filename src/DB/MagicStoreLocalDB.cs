/*
 * Holds one magic store state decoded from server hashtables, applying a payload only when its
 * timestamp is not older than the last one applied.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The player's magic store ("user_mgic_store" and the store's replies): {"goods": [shop item
	/// ids], "buy_times": refreshes bought today}.
	/// </summary>
	public class MagicStoreLocalDB
	{
		const string GOODS = "goods";
		const string BUY_TIMES = "buy_times";

		List<long> _goods = new List<long>();
		long _updateTime;

		public long buyTimes;

		public List<long> GetGoods()
		{
			return _goods;
		}

		public bool Update(object orgData, long updateTime)
		{
			Hashtable data = orgData as Hashtable;
			// An older updateTime is refused, an equal one is not: after 100 was applied, 90
			// returns false while 100 applies again.
			if (data == null || updateTime < _updateTime)
				return false;
			_updateTime = updateTime;
			bool changed = DatabaseTools.UpdateList(data, GOODS, _goods);
			changed |= DatabaseTools.UpdateData(data, BUY_TIMES, ref buyTimes);
			return changed;
		}

		public void UpdateDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
			{
				Update(orgDatas, updateTime);
				return;
			}
			// Every element shares one updateTime, so the equal-time rule lets all of them apply
			// in list order.
			for (int i = 0; i < list.Count; ++i)
				Update(list[i], updateTime);
		}
	}
}
