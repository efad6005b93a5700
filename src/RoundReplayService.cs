/*
 * Plays a list of IRound objects one after another. Reset or AddRound fills the list, Start marks
 * it running and plays the first round, Process forwards per-frame work to the current round, and
 * NextRound advances and plays the next round, stopping when none remain. AutoStep moves the index
 * without playing. The list also feeds validation and log tables keyed by round id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RoundReplayService
{
    private bool _isRunning;
    /// <summary>
    /// -1 means no round has been selected yet, and CurrentRound returns null until the index
    /// advances.
    /// </summary>
    private int _roundIndex = -1;
    private List<IRound> _rounds;
	
	public RoundReplayService () { }

	public void Reset (List<IRound> remainRounds)
	{
		Clear ();
		_rounds = remainRounds;
	}
	
    public void AddRound (IRound round)
    {
        if (_rounds == null) {
            _rounds = new List<IRound> ();
        }
        
        // The same instance is never added twice.
        if (!_rounds.Contains (round)) {
            _rounds.Add (round);
        }
    }
	
	public Hashtable GetNeedValidateData()
	{
		Hashtable data = new Hashtable ();
		for (int i = 0; i < _rounds.Count; i++) {
			Hashtable item = _rounds [i].GetValidateData();
			if (item != null){
				data.Add (_rounds[i].RoundID, _rounds[i].GetValidateData());
			}
		}
		return data;
	}

	/// <summary>
	/// Builds round id, then trigger PlayerId, then a table of target PlayerId to value, plus
	/// optional skillId and buffs keys. Hashtable.Add throws on a key already present, so these
	/// keys must be unique within their table.
	/// </summary>
	public Hashtable GetRoundLogData ()
	{
		Hashtable logData = new Hashtable ();
		for (int i = 0; i < _rounds.Count; i++) {
			var results = _rounds [i].Results;
			Hashtable roundData = null;
			if (logData.ContainsKey (_rounds [i].RoundID)) {
				roundData =	logData [_rounds [i].RoundID] as Hashtable;
			} else {
				roundData = new Hashtable ();
				logData.Add (_rounds [i].RoundID, roundData);
			}
			Hashtable targets = new Hashtable ();
			if (_rounds [i].SkillId > 0) {	
				targets.Add ("skillId", _rounds [i].SkillId);
			}
			for (int j = 0; j < results.Count; j++) {
				targets.Add (results [j].Target.PlayerId, results [j].Value);
				if (results [j].Buffs.Count > 0) {
					targets.Add ("buffs", results [j].GetBuffIds ());
				}
			}
			roundData.Add (_rounds [i].Trigger.PlayerId, targets);
		}
		return logData;
	}
	
	public int TotalRound {
		get {
			return  _rounds.Count;
		}
	}
    
    bool HasNext ()
    {
		int index = _roundIndex + 1;
        return index < _rounds.Count;
    }
	
	public IRound CurrentRound {
		get{ 
			if(_rounds != null && _roundIndex >= 0 && _rounds.Count > _roundIndex){
				return _rounds[_roundIndex];
			}
			return null;
		}
	}

	public void AutoStep ()
	{
		if (HasNext ()) {
			_roundIndex ++;
		}
	}
	
	/// <summary>
	/// Returns false when not running. When no round remains, it stops the service and returns
	/// false.
	/// </summary>
	public bool NextRound ()
	{
		if (!_isRunning) {
			return false;
		}
		if (HasNext ()) {
			_roundIndex++;
			IRound round = _rounds [_roundIndex];
			round.Play ();
			return true;
		}
		else {
			Stop ();
			return false;
		}
	}

    public void Start ()
    {
        if (_rounds == null || _rounds.Count == 0) {
            return;
        }  
        _isRunning = true;
        NextRound ();
    }
	
	/// <summary>
	/// Uses the index set by Start or NextRound, so Start must have played a round first.
	/// </summary>
	public void Process ()
	{
		if (_isRunning) {
			IRound round = _rounds [_roundIndex];
			round.Process ();
		}
	}
    
    public void Stop()
    {
        _isRunning = false;
    }
	
	public void Destroy()
	{
		Clear();
	}
	
	public void Clear(){
		Stop();
		_rounds = null;
		_roundIndex = -1;
	}
}
