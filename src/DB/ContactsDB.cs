using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// The player's contacts ("user_contacts"): rows of {"uid", "type"} where type is "friend",
	/// "blocking" (the player blocks uid), "blocked" (uid blocks the player) or "invited" (uid asks
	/// to be the player's contact, waiting for an answer).
	/// </summary>
	public class ContactsDB
	{
		const string UID = "uid";
		const string TYPE = "type";
		const string FRIEND = "friend";
		const string BLOCKING = "blocking";
		const string BLOCKED = "blocked";
		const string INVITED = "invited";

		public List<long> friends = new List<long>();
		public List<long> blocking = new List<long>();
		public List<long> beBlocked = new List<long>();
		public List<long> invited = new List<long>();

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(long), friends.Count + blocking.Count + beBlocked.Count + invited.Count);
		}

		List<long> ListOf(Hashtable row)
		{
			string type = null;
			DatabaseTools.UpdateData(row, TYPE, ref type);
			switch (type)
			{
				case FRIEND:
					return friends;
				case BLOCKING:
					return blocking;
				case BLOCKED:
					return beBlocked;
				case INVITED:
					return invited;
			}
			return null;
		}

		public void UpdateDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				List<long> contacts = ListOf(row);
				long uid = DatabaseTools.GetKey(row, UID);
				if (contacts != null && uid != 0 && !contacts.Contains(uid))
					contacts.Add(uid);
			}
		}

		/// <summary>
		/// The "del" list holds the same {"uid", "type"} rows.
		/// </summary>
		public void RemoveDatas(object orgDatas, long updateTime)
		{
			ArrayList list = orgDatas as ArrayList;
			if (list == null)
				return;
			for (int i = 0; i < list.Count; ++i)
			{
				Hashtable row = list[i] as Hashtable;
				List<long> contacts = ListOf(row);
				if (contacts != null)
					contacts.Remove(DatabaseTools.GetKey(row, UID));
			}
		}
	}
}
