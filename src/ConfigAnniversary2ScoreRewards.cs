/*
 * Builds and serves the score-reward table, grouped by round. BuildDB parses the raw Hashtable
 * into two lookups: one by string ID and one by internal id. It then files every entry into a
 * per-round list and sorts each list by ascending ScoreReq. GetData reads the two lookups, and
 * GetRewardInfoList reads the round lists.
 */
using System.Collections.Generic;
using System.Collections;

public class ConfigAnniversary2ScoreRewards
{
	private Dictionary<long, List<AllianceWarScoreRewardInfo>> _allRewardInfoList = new Dictionary<long, List<AllianceWarScoreRewardInfo>>();

	private Dictionary<string, AllianceWarScoreRewardInfo> datas;
	private Dictionary<long, AllianceWarScoreRewardInfo> dicByUniqueId;

	/// <summary>
	/// Never returns null: an unknown round gets a new empty list stored under it. Later BuildDB
	/// entries for that round are appended to this same list.
	/// </summary>
	public List<AllianceWarScoreRewardInfo> GetRewardInfoList(long round)
	{
		if (!_allRewardInfoList.ContainsKey(round))
		{
			_allRewardInfoList.Add(round, new List<AllianceWarScoreRewardInfo>());
		}

		return _allRewardInfoList[round];
	}

	public void BuildDB(object res)
	{
		ConfigParse parser = new ConfigParse();
		parser.Parse<AllianceWarScoreRewardInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);

		foreach (var item in dicByUniqueId)
		{
			if (!_allRewardInfoList.ContainsKey(item.Value.Round))
			{
				_allRewardInfoList.Add(item.Value.Round, new List<AllianceWarScoreRewardInfo>());
			}

			List<AllianceWarScoreRewardInfo> curList = _allRewardInfoList[item.Value.Round];
			curList.Add(item.Value);
		}

		// This sorts every round list, including lists created earlier by GetRewardInfoList, so
		// each one ends up in ascending ScoreReq order.
		foreach (var item in _allRewardInfoList)
		{
			item.Value.Sort((x, y) => { return x.ScoreReq.CompareTo(y.ScoreReq); });
		}
	}

	public AllianceWarScoreRewardInfo GetData(long id)
	{
		if (dicByUniqueId.ContainsKey(id))
			return dicByUniqueId[id];
		return null;
	}

	public AllianceWarScoreRewardInfo GetData(string id)
	{
		if (datas.ContainsKey(id))
			return datas[id];
		return null;
	}

	public void Clear()
	{
		if (datas != null)
		{
			datas.Clear();
			datas = null;
		}

		if (dicByUniqueId != null)
		{
			dicByUniqueId.Clear();
			dicByUniqueId = null;
		}

		// The round dictionary is emptied but kept, while the two lookups above are set to null.
		if (_allRewardInfoList != null)
		{
			_allRewardInfoList.Clear();
		}
	}
}
