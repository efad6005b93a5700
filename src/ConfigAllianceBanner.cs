/*
 * Loads the alliance banner table and serves banner lists filtered by type, by prestige lock
 * state, or by type and banner number. BuildDB fills two dictionaries and a list of the rows that
 * have a non-empty id. The type queries and Get(type, bannerId) read that list, while the prestige
 * queries read the long-keyed dictionary. Lock-state lists are sorted by the banner's priority,
 * and type lists are sorted by bannerId.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ConfigAllianceBanner
{
	private Dictionary<string, AllianceBannerInfo> _datas;
	private Dictionary<long, AllianceBannerInfo>_dicByUniqueId;
	
	private List<AllianceBannerInfo> _allianceBannerInfoList = new List<AllianceBannerInfo>();

	public void BuildDB (object res)
	{
		ConfigParse par = new ConfigParse();
		par.Parse<AllianceBannerInfo, string> (res as Hashtable, "id", out _datas, out _dicByUniqueId);
	
		// BuildDB appends to the list without emptying it, so Clear should be called before
		// loading again to avoid duplicate entries.
		foreach(var item in _datas.Values)
		{
			if(item == null)
				continue;
			
			if(!string.IsNullOrEmpty(item.id))
			{
				_allianceBannerInfoList.Add(item);
			}
		}
	}

	public void Clear()
	{
		if (_datas != null) {
			_datas.Clear();
		}
		if(_dicByUniqueId != null){
			_dicByUniqueId.Clear();
		}
		if(_allianceBannerInfoList != null){
			_allianceBannerInfoList.Clear();
		}
	}
	
	/// <summary>
	/// 获取联盟旗帜信息
	/// </summary>
	public List<AllianceBannerInfo> GetInfoList ()
	{
		if (_allianceBannerInfoList != null) {
			// Returns the stored list itself, so callers that modify it change what later queries
			// see.
			return _allianceBannerInfoList;
		}
		return null;
	}
	
	/// <summary>
	/// 根据旗帜种类获取信息
	/// </summary>
	public List<AllianceBannerInfo> GetInfoListByType (int type)
	{
		List<AllianceBannerInfo> infoListByType = new List<AllianceBannerInfo> ();

		for (int i = 0; i < _allianceBannerInfoList.Count; i ++) {
			if (_allianceBannerInfoList [i].type == type) {
				infoListByType.Add (_allianceBannerInfoList [i]);
			}
		}

		infoListByType.Sort ((AllianceBannerInfo a, AllianceBannerInfo b) => {
			return a.bannerId.CompareTo(b.bannerId);
		});

		return infoListByType;
	}
	
	/// <summary>
	/// 获取解锁的联盟旗帜列表
	/// </summary>
	public List<AllianceBannerInfo> GetUnlockedAllianceBanners (long prestige)
	{
		List<AllianceBannerInfo> allianceInfos = new List<AllianceBannerInfo> ();
		
		List<AllianceBannerInfo> allianceBannerList = new List<AllianceBannerInfo>();
		var ite = _dicByUniqueId.GetEnumerator();
		while(ite.MoveNext())
		{
			allianceBannerList.Add(ite.Current.Value);
		}
		
		for (int i = 0; i < allianceBannerList.Count; i ++) {
			// A banner unlocks when prestige reaches its threshold: with prestige 500, banners
			// needing 0 and 500 are unlocked and one needing 1000 is not. GetLockedAllianceBanners
			// uses the opposite test, so for the same prestige each banner lands in exactly one of
			// the two lists.
			if (prestige >= allianceBannerList [i].prestige) {
				allianceInfos.Add (allianceBannerList [i]);	
			}
		}
		
		allianceInfos.Sort (Compare);
		return allianceInfos;
	}
	
	/// <summary>
	/// 获取没解锁的联盟旗帜列表
	/// </summary>
	public List<AllianceBannerInfo> GetLockedAllianceBanners (long prestige)
	{
		List<AllianceBannerInfo> allianceInfos = new List<AllianceBannerInfo> ();
		List<AllianceBannerInfo> allianceBannerList = new List<AllianceBannerInfo>();
		var ite = _dicByUniqueId.GetEnumerator();
		while(ite.MoveNext())
		{
			allianceBannerList.Add(ite.Current.Value);
		}
		for (int i = 0; i < allianceBannerList.Count; i ++) {
			if (prestige < allianceBannerList [i].prestige) {
				allianceInfos.Add (allianceBannerList [i]);	
			}
		}

		allianceInfos.Sort (Compare);
		return allianceInfos;
	}
	
	private int Compare(AllianceBannerInfo a, AllianceBannerInfo b)
	{
		// Orders by level ascending: levels 3 and 5 give -1, so the level 3 banner comes first.
		return Math.Sign(a.level - b.level);
	}
	

	public AllianceBannerInfo Get(long interalId)
	{
		if(_dicByUniqueId.ContainsKey(interalId))
		{
			return _dicByUniqueId[interalId];
		}
		return null;
	}
	
	public AllianceBannerInfo Get(string id)
	{
		if (_datas.ContainsKey(id)) {
			return _datas[id];
		}
		return null;
	}

	public AllianceBannerInfo Get(int type, int bannerId)
	{
		// Scans in list order and returns the first match, or null if none matches.
		for (int i = 0; i < _allianceBannerInfoList.Count; i++) {
			if(_allianceBannerInfoList[i].type == type && _allianceBannerInfoList[i].bannerId == bannerId)
			{
				return _allianceBannerInfoList[i];
			}
		}

		return null;
	}
}
