/*
 * Loads the celebration scoring rules, each a type, a formula, a score and a localization key, and
 * indexes them by string id and by internalId. BuildDB also builds a list of the non-null rows
 * with a non-empty id, sorted by internalId. Description fills the localized text with the score
 * and the number taken from the formula. Clear empties the collections in place, so lookups
 * afterwards return null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ValhallaAllianceCelebrationScoreInfo
{
	public long internalId;
	
	[ConfigAttribute(Name = "id")]
	public string id;
	
	[ConfigAttribute(Name = "type")]
	public string type;
	
	[ConfigAttribute(Name = "formula")]
	public string formula;
	
	[ConfigAttribute(Name = "score")]
	public long score;
	
	[ConfigAttribute(Name = "description")]
	public string description;

	public string Description
	{
		get
		{
			// A row with no description key returns an empty string without touching localization.
			if (string.IsNullOrEmpty(description))
			{
				return string.Empty;
			}
			// Placeholder "1" takes the score and "0" takes the number from
			// Utils.GetNumber(formula). With a score of 50, "1" becomes "50". The dictionary is
			// rebuilt on every read.
			Dictionary<string, string> dict = new Dictionary<string,string>();
			dict.Add("1", score.ToString());
			dict.Add("0", Utils.GetNumber(formula).ToString());
			return I2.Loc.ScriptLocalization.GetWithPara(description,dict, true);
		}
	}
}

public class ConfigValhallaAllianceCelebrationScore
{
	private List<ValhallaAllianceCelebrationScoreInfo> _allianceCelebrationScoreInfoList = new List<ValhallaAllianceCelebrationScoreInfo>();
	
	private Dictionary<string, ValhallaAllianceCelebrationScoreInfo> _datas;
	
	private Dictionary<long, ValhallaAllianceCelebrationScoreInfo> _dicByUniqueId;
	
	public void BuildDB(object res)
	{		
		ConfigParse configParse = new ConfigParse();		
		configParse.Parse(res as Hashtable, "id", out _datas, out _dicByUniqueId);
		
		var enumerator = _datas.Values.GetEnumerator();
		while(enumerator.MoveNext())
		{
			if(enumerator.Current == null)
				continue;
			if(string.IsNullOrEmpty(enumerator.Current.id))
				continue;
			_allianceCelebrationScoreInfoList.Add(enumerator.Current);
		}

		// Sorting by internalId gives GetInfoList a fixed order regardless of dictionary
		// enumeration. Rows are appended without clearing first, so Clear must run before a
		// rebuild.
		_allianceCelebrationScoreInfoList.Sort((a, b) => a.internalId.CompareTo(b.internalId));
	}
	
	public void Clear()
	{
		if (_datas != null)
		{
			_datas.Clear();		
		}
		if (_dicByUniqueId != null)
		{
			_dicByUniqueId.Clear();		
		}
		if(_allianceCelebrationScoreInfoList != null)
		{
			_allianceCelebrationScoreInfoList.Clear();
		}
	}
	
	public List<ValhallaAllianceCelebrationScoreInfo> GetInfoList()
	{
		// Returns the live sorted list, not a copy.
		return _allianceCelebrationScoreInfoList;
	}
	public ValhallaAllianceCelebrationScoreInfo Get(long interalId)
	{
		if (_dicByUniqueId.ContainsKey (interalId)) 
		{
			return _dicByUniqueId [interalId];
		}
		return null;
	}
	
	public ValhallaAllianceCelebrationScoreInfo Get(string id)
	{
		if (_datas.ContainsKey(id))
		{
			return _datas[id];
		}
		return null;
	}
}
