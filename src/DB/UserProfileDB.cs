/*
 * Keeps the player's profile counters as a flat name-to-number map that each push merges into,
 * refusing pushes older than the last accepted one.
 */
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The player's profile counters ("user_profile"): {"troops_healed": n, ...}.
	/// </summary>
	public class UserProfileDB
	{
		Dictionary<string, long> _datas = new Dictionary<string, long>();
		long _updateTime;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(long), _datas.Count);
		}

		/// <summary>
		/// The counter's value, 0 when the player has none.
		/// </summary>
		public long Get(string name)
		{
			long value;
			return name != null && _datas.TryGetValue(name, out value) ? value : 0;
		}

		public void UpdateDatas(object orgDatas, long updateTime)
		{
			Hashtable data = orgDatas as Hashtable;
			ArrayList list = orgDatas as ArrayList;
			// A push wrapped in a list uses only its first element.
			if (list != null && list.Count > 0)
				data = list[0] as Hashtable;
			// An equal updateTime is still accepted. Keys absent from the push keep their counts,
			// because entries are only overwritten, never removed.
			if (data == null || updateTime < _updateTime)
				return;
			_updateTime = updateTime;
			foreach (DictionaryEntry entry in data)
			{
				long value;
				if (DatabaseTools.UpdateData(entry.Value, out value))
					_datas[entry.Key.ToString()] = value;
			}
		}
	}
}
