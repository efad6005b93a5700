/*
 * Base for one combat stat of a RoundPlayer. Setup stores a base and max value and calls the
 * virtual Reset, and CurrentValue is the stored value plus every change recorded by AddValue,
 * floored at zero and capped at MaxValue only when a subclass enables AutoFix. Raw changes are
 * also kept unclamped, and TotalHeal and TotalHurt sum those. Protected helpers let subclasses
 * derive values from the owner's buffs, camp and DragonKnightData through AttributeCalcHelper and
 * the property-rate config table.
 */
using DB;
using UnityEngine;
using System.Collections.Generic;

public abstract class RoundPlayerAttribute
{
	private int _baseValue;
	private int _currentValue;
	private int _maxValue;

	/// <summary>
	/// The first list holds the applied changes, clamped at the time they are added. The second
	/// holds the raw amounts as passed in.
	/// </summary>
	private List<int> _changeValues = new List<int> ();
	private List<int> _orginValues = new List<int> ();

	RoundPlayer _owner;
	protected RoundPlayerAttribute (RoundPlayer owner)
	{
		_owner = owner;
	}

	protected RoundPlayer Owner {
		get {
			return _owner;
		}
	}

	/// <summary>
	/// Example: raw changes of -20, 15 and -5 give a TotalHeal of 15 and a TotalHurt of 25.
	/// </summary>
	public int TotalHeal {
		get{ 
			int result = 0;
			for (int j = 0; j < _orginValues.Count; j++) {
				if (_orginValues [j] > 0) {
					result += _orginValues [j];
				}
			}
			return result;
		}
	}

	public int TotalHurt {
		get {
			int result = 0;
			for (int j = 0; j < _orginValues.Count; j++) {
				if (_orginValues [j] < 0) {
					result += _orginValues [j];
				}
			}
			return Mathf.Abs (result);
		}
	}

	protected int BaseValue {
		get {
			return _baseValue;
		}
	}

	/// <summary>
	/// Converts OutBattleBaseValue into its in-battle value using the owner's current buffs and
	/// camp.
	/// </summary>
	protected virtual int InBattleBaseValue {
		get {
			List<BattleBuff> buffs = Owner.GetAllBuffs ();
			bool isEvil = Owner.PlayerCamp == RoundPlayer.Camp.Evil;
			DragonKnightData dkData = DBManager.inst.DB_DragonKnight.GetDragonKnightData (Owner.Uid);
			int result = AttributeCalcHelper.Instance.CalcAttributeInBattleFromOutBattle (OutBattleBaseValue, Type, isEvil, buffs, dkData);
			return result;
		}
	}

	public virtual int OutBattleBaseValue
	{
		get{
			return BaseValue;
		}
	}

	/// <summary>
	/// maxValue defaults to 0 for stats without a ceiling, and the Init call runs the subclass's
	/// Reset.
	/// </summary>
	public void Setup (int baseValue, int maxValue = 0)
	{
		_baseValue = baseValue;
		_maxValue = maxValue;
		Init ();
	}

	protected virtual DragonKnightAttibute.Type Type {
		get{ 
			return DragonKnightAttibute.Type.None;
		}
	}

	protected void Init ()
	{
		Reset ();
	}
	
	/// <summary>
	/// Only increases are clamped, to the room left under MaxValue. With CurrentValue 90 and
	/// MaxValue 100, adding 25 records 10 as applied and 25 as raw.
	/// </summary>
	public void AddValue (int value)
	{
		_orginValues.Add (value);
		if (CurrentValue + value > MaxValue) {
			value = MaxValue - CurrentValue;
		}
		_changeValues.Add (value);
	}
	
	/// <summary>
	/// Ignores values of zero or less and caps the rest at MaxValue. Recorded changes are still
	/// added on top when CurrentValue is read.
	/// </summary>
	public void SetCurrentValue (int value)
	{
		if (value <= 0)
			return;
		
		_currentValue = value;
		if (_currentValue > _maxValue) {
			_currentValue = _maxValue;
		}
	}

	public float Progress {
		get {
			return _currentValue / (float)_maxValue;
		}
	}

	public int CurrentValue {
		get {
			int value = _currentValue;
			for (int i = 0; i < _changeValues.Count; i++) {
				value += _changeValues [i];
			}
			if (value < 0)
				return 0;
			if (AutoFix) {
				if (value > MaxValue)
					return MaxValue;
			}
			return value;
		}
		protected set {
			_currentValue = value;
		}
	}

	protected virtual bool AutoFix {
		get {
			return false;
		}
	}

	public int MaxValue {
		get {
			return _maxValue;
		}
		set {
			_maxValue = value;
		}
	}

	public virtual void Reset ()
	{
	}

	/// <summary>
	/// The argument type picks the config row, and this attribute's own Type picks the column. The
	/// factor stays 0 when the row is missing or either type is outside its switch. Example: an
	/// adjusted value of 40 with factor 0.5 gives 20.
	/// </summary>
	protected float GetOutBattleAttibutePlus (float baseValue, DragonKnightAttibute.Type type)
	{
		if (baseValue == 0) {
			return 0;
		}
		float result = 0;
		bool isEvil = _owner.PlayerCamp == RoundPlayer.Camp.Evil;
		List<BattleBuff> buffs = _owner.GetAllBuffs ();
		DragonKnightData dkData = DBManager.inst.DB_DragonKnight.GetDragonKnightData (Owner.Uid);
		int value = AttributeCalcHelper.Instance.CalcAttributeOutBattle (baseValue, type, isEvil, buffs, dkData);
		float factor = 0;
		string propertyName = string.Empty;
		switch (type) {
		case DragonKnightAttibute.Type.Strong:
			propertyName = "strength";
			break;
		case DragonKnightAttibute.Type.Intelligence:	
			propertyName = "intelligent";
			break;
		case DragonKnightAttibute.Type.Armor:	
			propertyName = "armor";
			break;
		case DragonKnightAttibute.Type.Constitution:	
			propertyName = "constitution";
			break;
		}
		DragonKnightPropertyRateStaticInfo data = ConfigManager.inst.DBDragonKnightPropertyRate.GetData (propertyName);
		
		if (data != null) {
			switch (Type) {
			case DragonKnightAttibute.Type.Damge:
				factor = data.Attack;
				break;
			case DragonKnightAttibute.Type.Defense:
				factor = data.Defence;
				break;
			case DragonKnightAttibute.Type.Health:
				factor = data.Health;
				break;
			case DragonKnightAttibute.Type.MagiceDamge:
				factor = data.Magic;
				break;
			}
		}
		result = value * factor;
		return result;
	}

	/// <summary>
	/// Scales only the part that battle adds. An in-battle value of 50 against an out-of-battle
	/// value of 40, with factor 2, gives 20.
	/// </summary>
	protected float GetInBattleAttibutePlus (float baseValue, DragonKnightAttibute.Type type)
	{
		if (baseValue == 0) {
			return 0;
		}
		bool isEvil = _owner.PlayerCamp == RoundPlayer.Camp.Evil;
		List<BattleBuff> buffs = _owner.GetAllBuffs ();
		DragonKnightData dkData = DBManager.inst.DB_DragonKnight.GetDragonKnightData (Owner.Uid);
		int value = AttributeCalcHelper.Instance.CalcAttributeInBattle (baseValue, type, isEvil, buffs, dkData);
		int outBattleValue = AttributeCalcHelper.Instance.CalcAttributeOutBattle (baseValue, type, isEvil, buffs, dkData);
		float factor = 0;
		string propertyName = string.Empty;
		switch (type) {
		case DragonKnightAttibute.Type.Strong:
			propertyName = "strength";
			break;
		case DragonKnightAttibute.Type.Intelligence:	
			propertyName = "intelligent";
			break;
		case DragonKnightAttibute.Type.Armor:	
			propertyName = "armor";
			break;
		case DragonKnightAttibute.Type.Constitution:	
			propertyName = "constitution";
			break;
		}
		DragonKnightPropertyRateStaticInfo data = ConfigManager.inst.DBDragonKnightPropertyRate.GetData (propertyName);
		
		if (data != null) {
			switch (Type) {
			case DragonKnightAttibute.Type.Damge:
				factor = data.Attack;
				break;
			case DragonKnightAttibute.Type.Defense:
				factor = data.Defence;
				break;
			case DragonKnightAttibute.Type.Health:
				factor = data.Health;
				break;
			case DragonKnightAttibute.Type.MagiceDamge:
				factor = data.Magic;
				break;
			}
		}

		return (value - outBattleValue) * factor;
	}

	/// <summary>
	/// Rounds up. A percent of 0.25 on a base of 10 gives 12.5, which becomes 13.
	/// </summary>
	protected int AddPercent (float baseValue, DragonKnightAttibute.Type type)
	{
	
		bool isEvil = Owner.PlayerCamp == RoundPlayer.Camp.Evil;
		List<BattleBuff> buffs = Owner.GetAllBuffs ();
		DragonKnightData dkData = DBManager.inst.DB_DragonKnight.GetDragonKnightData (Owner.Uid);
		float percent = AttributeCalcHelper.Instance.GetAttributePercent (type, isEvil, buffs, dkData);
		
		baseValue = (1 + percent) * baseValue;

		return Mathf.CeilToInt (baseValue);
	}

	/// <summary>
	/// Adds the Value of every owner buff whose Type equals this attribute's Type.
	/// </summary>
	protected int BuffFactor (int result)
	{
		List<BattleBuff> results = Owner.GetAllBuffs ();
		for (int i = 0; i < results.Count; i++) {
			BattleBuff buff = results [i];
			if (buff.Type == Type) {
				result += buff.Value;
			}
		}
		return result;
	}
}
