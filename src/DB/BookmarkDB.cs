/*
 * Keeps the player's bookmarks under a string key that Bookmark.GetKey derives from the tile.
 * Update adds a new bookmark or re-decodes the stored one, and onDataUpdated fires for both cases.
 * onDataReomve fires before the bookmark leaves the dictionary. The data property exposes the live
 * dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the player's bookmarks ("user_bookmark"), keyed by tile.
	/// </summary>
	public class BookmarkDB
	{
		/// <summary>
		/// Keyed by the string Bookmark.GetKey builds, so two bookmarks on the same tile share one
		/// entry.
		/// </summary>
		Dictionary<string, Bookmark> _datas = new Dictionary<string, Bookmark>();

		public event Action<Bookmark> onDataUpdated;
		public event Action<Bookmark> onDataReomve;

		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(Bookmark), _datas.Count);
		}

		void Publish_OnDataChanged(string key, Bookmark data)
		{
		}


		/// <summary>
		/// Unlike the other DBs, creation also raises onDataUpdated, so listeners see new bookmarks
		/// as well.
		/// </summary>
		void Publish_OnDataCreate(string key, Bookmark data)
		{
			if (onDataUpdated != null)
				onDataUpdated(data);
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataUpdate(string key, Bookmark data)
		{
			if (onDataUpdated != null)
				onDataUpdated(data);
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemove(string key, Bookmark data)
		{
			if (onDataReomve != null)
				onDataReomve(data);
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemoved(string key, Bookmark data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			Bookmark tmpData = new Bookmark();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			// The key comes from the decoded coordinate, so it must match the key that GetKey
			// gives for the raw payload, or later updates would add a second entry.
			string key = Bookmark.GetKey(tmpData.coordinate);
			// default(string) is null, so this rejects only a null key.
			if (key == default(string) || _datas.ContainsKey(key))
				return false;
			_datas.Add(key, tmpData);
			Publish_OnDataCreate(key, tmpData);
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

			string key = Bookmark.GetKey(properties);
			if (key == default(string))
				return false;

			Bookmark data;
			if (!_datas.TryGetValue(key, out data))
				return Add(properties, updateTime);
			// No event fires when the update time is rejected or nothing changed.
			if (!data.Decode(properties, updateTime))
				return false;
			Publish_OnDataUpdate(key, data);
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

		public bool Remove(string key, long updateTime)
		{
			Bookmark data;
			// Removal needs a non-null stored key and a row whose CheckUpdateTime accepts
			// updateTime.
			if (key == default(string) || !_datas.TryGetValue(key, out data) || !data.CheckUpdateTime(updateTime))
				return false;
			// Listeners run before the entry is dropped.
			Publish_OnDataRemove(key, data);
			_datas.Remove(key);
			Publish_OnDataRemoved(key, data);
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
				Remove(Bookmark.GetKey(list[i]), updateTime);
		}

		public Bookmark Get(string key)
		{
			Bookmark data;
			// Dictionary lookups throw on a null key, so a null key returns null here instead.
			if (key == null)
				return null;
			_datas.TryGetValue(key, out data);
			return data;
		}

		public Dictionary<string, Bookmark> data
		{
			// Returns the stored dictionary itself; changes made through it raise no events.
			get { return _datas; }
		}
	}
}
