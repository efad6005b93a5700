/*
 * Loads king skills into dictionaries by string id and by internal id, plus a list sorted by Name
 * that GetByType and GetAll read. BuildDB must run before any lookup, and after Clear all three
 * collections are null until it runs again.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigKingSkill
{
	private ConfigParse parse = new ConfigParse();
	private Dictionary<string, KingSkillInfo> _datas;
	private Dictionary<long, KingSkillInfo> _dicByUniqueId;
	private List<KingSkillInfo> _allSkillInfo;

	public void BuildDB(object res)
	{
		parse.Parse<KingSkillInfo, string>(res as Hashtable, "ID", out _datas, out _dicByUniqueId);

		// 生成排序的列表，用于类型查询
		_allSkillInfo = new List<KingSkillInfo>();
		foreach (var item in _datas)
		{
			_allSkillInfo.Add(item.Value);
		}
		// Because the list is sorted by Name, GetByType returns the skill whose Name sorts first
		// among skills that share a type.
		_allSkillInfo.Sort((KingSkillInfo x, KingSkillInfo y) => { return x.Name.CompareTo(y.Name); });
	}

	public void Clear()
	{
		if (_datas != null)
		{
			_datas.Clear();
			_datas = null;
		}
		if (_dicByUniqueId != null)
		{
			_dicByUniqueId.Clear();
			_dicByUniqueId = null;
		}
		if (_allSkillInfo != null)
		{
			_allSkillInfo.Clear();
			_allSkillInfo = null;
		}
	}

	public KingSkillInfo GetById(long skillId)
	{
		if (_dicByUniqueId.ContainsKey(skillId))
		{
			return _dicByUniqueId[skillId];
		}
		return null;
	}

	public KingSkillInfo Get(string id)
	{
		KingSkillInfo info = null;
		// TryGetValue leaves info null when the id is absent, so a missing id returns null.
		_datas.TryGetValue(id, out info);
		return info;
	}

	public KingSkillInfo GetByType(string type)
	{
		for (int i = 0; i < _allSkillInfo.Count; i++)
		{
			var info = _allSkillInfo[i];
			if (info.SkillType == type)
			{
				return info;
			}
		}
		return null;
	}


	/// <summary>
	/// Returns the stored list itself, so changes made by callers also change what GetByType
	/// searches.
	/// </summary>
	public List<KingSkillInfo> GetAll()
	{
		return _allSkillInfo;
	}
}
