using System;
using System.Collections;
using System.Collections.Generic;

namespace DB
{
	/// <summary>
	/// Keeps the artifacts of the kingdoms the player sees ("artifact"), keyed by kingdom and artifact
	/// id.
	/// </summary>
	public class ArtifactDB
	{
		Dictionary<long, ArtifactData> _datas = new Dictionary<long, ArtifactData>();


		public long GetMemorySize()
		{
			return DatabaseUtils.GetMemorySize(typeof(ArtifactData), _datas.Count);
		}

		void Publish_OnDataChanged(long key, ArtifactData data)
		{
		}


		void Publish_OnDataCreate(long key, ArtifactData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataUpdate(long key, ArtifactData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemove(long key, ArtifactData data)
		{
			Publish_OnDataChanged(key, data);
		}

		void Publish_OnDataRemoved(long key, ArtifactData data)
		{
		}

		bool Add(Hashtable properties, long updateTime)
		{
			ArtifactData tmpData = new ArtifactData();
			if (!tmpData.Decode(properties, updateTime))
				return false;
			long key = ArtifactData.GetKey(tmpData.WorldId, tmpData.ArtifactId);
			if (key == default(long) || _datas.ContainsKey(key))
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

			long key = ArtifactData.GetKey(properties);
			if (key == default(long))
				return false;

			ArtifactData data;
			if (!_datas.TryGetValue(key, out data))
				return Add(properties, updateTime);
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

		public bool Remove(long key, long updateTime)
		{
			ArtifactData data;
			if (key == default(long) || !_datas.TryGetValue(key, out data) || !data.CheckUpdateTime(updateTime))
				return false;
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
				Remove(ArtifactData.GetKey(list[i]), updateTime);
		}

		public ArtifactData Get(long key)
		{
			ArtifactData data;
			_datas.TryGetValue(key, out data);
			return data;
		}

		const string DRAGON_SKILL_LEVEL_EFFECT = "dragon_skill_level";

		public ArtifactData Get(long worldId, int artifactId)
		{
			return Get(ArtifactData.GetKey(worldId, artifactId));
		}

		public ArtifactData GetArtifactData(long worldId, long artifactId)
		{
			return Get(ArtifactData.GetKey(worldId, artifactId));
		}

		/// <summary>
		/// Extra levels the artifacts the player uid wears give the dragon skill group: artifacts with
		/// the "dragon_skill_level" effect name the group in their first effect value and the levels in
		/// the second.
		/// </summary>
		public int GetExtarLevel(long uid, long skillGroupId)
		{
			HeroData hero = DBManager.inst.DB_hero.Get(uid);
			if (hero == null)
				return 0;
			int level = 0;
			foreach (int artifactId in hero.Artifacts.Values)
			{
				ArtifactInfo info = ConfigManager.inst.DB_Artifact.Get(artifactId);
				if (info != null && info.activeEffect == DRAGON_SKILL_LEVEL_EFFECT && (long)info.activeEffectValue == skillGroupId)
					level += (int)info.activeEffectValue2;
			}
			return level;
		}
	}
}
