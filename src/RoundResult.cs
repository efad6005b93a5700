/*
 * Outcome of a round for one target, holding a result type, a signed value, the target player and
 * the buffs applied. RoundPlayer reads Buffs for UnderAttack and Enhance packets and Type and
 * Value for HUD colours and numbers. The replay log reads Target, Value and the buff ids.
 */
using System;
using System.Collections.Generic;

public class RoundResult
{
    public enum ResultType
    {
        None,
        Miss,
        NormalDamage,
        SkillDamage,
        Rebound,
        Heal,
    }
    
    ResultType _type;
    
    RoundPlayer _target;
    
    int _value;
    List<BattleBuff> _buffs;
    bool _isMyself;
	long _dataId = -1;
	/// <summary>
	/// Both default to -1 until set.
	/// </summary>
	int _duration = -1;
	
	public RoundResult ()
	{
	}
	
	public bool IsMyself {
		get {
			
			return _isMyself;
		}
		set {
			_isMyself = value;
		}
	}
	
	public void AddBuff (BattleBuff buff)
	{
		Buffs.Add (buff);
	}
	
	/// <summary>
	/// Created on first access, so it is never null. GetBuffIds does not create the list and
	/// returns an empty one when no buffs exist.
	/// </summary>
	public List<BattleBuff> Buffs {
		get {
			if (_buffs == null) {
				_buffs = new List<BattleBuff> ();
			}
			return _buffs;
		}
	}
	
	public List<long> GetBuffIds ()
	{
		var ids = new List<long> ();
		if (_buffs != null) {
			for (int i = 0; i < _buffs.Count; i++) {
				ids.Add (_buffs [i].BuffId);
			}
		}
		return ids;
	}
	
	public int Duration {
		get {
			return _duration;
		}
		set {
			_duration = value;
		}
	}
	
    /// <summary>
    /// Positive values are shown by RoundPlayer as health gained, and zero or negative values as
    /// health lost.
    /// </summary>
    public int Value {
        get {
            return _value;
        }
        set {
			_value = value;
        }
    }
    
    public RoundPlayer Target {
        get {
            return _target;
        }
        set {
            _target = value;
        }
    }
	
	public long DataId {
        get {
            return _dataId;
        }
        set {
            _dataId = value;
        }
    }
    
    public ResultType Type {
        get {
            return _type;
        }
        set {
            _type = value;
        }
    }
    
    public bool Decode (object result)
    {
		return false;
    }

    public override string ToString ()
    {
        return string.Format ("[RoundResult]");
    }
}
