/*
 * Models one combatant in a turn-based battle. Raw stats are set through properties, then Init
 * wraps damage, magic, health, defense and the two recover stats in attribute objects, after which
 * those stat getters read the attribute's current value. Startup binds an Animation and a HUD and
 * lets the subclass register its states. Receive then turns each battle packet into buff and
 * cooldown updates, a named state transition and HUD refreshes. Buffs and skill cooldowns live in
 * per-player dictionaries, and adding or expiring buffs rebuilds every attribute object, so Init
 * must run before AddBuff, ResetAttributes or the attribute-backed getters.
 */
using DB;
using UnityEngine;
public abstract class RoundPlayer
{
	/// <summary>
	/// PlayerCamp reports one of these. Evil is passed as the isEvil flag to attribute
	/// calculations, and Moral makes ResetAttributes restore original health in monster and boss
	/// rooms.
	/// </summary>
	public enum Camp
	{
		None,
		Evil,
		Moral,
	}

	#region Data  角色属性方法
	private long _playerId;
	private long _skillId;
	
	/// <summary>
	/// These raw values reach the attribute objects only through Setup in Init, so writing them
	/// after Init does not change what Health, HealthMax, Damge, MagicDamge or Defense return.
	/// </summary>
	private int _health;
	private int _healthMax;
	private int _mana;
	private int _manaMax;
	private int _rebund;
	private int _speed;
	
	private int _defense;
	private int _damge;
	private int _magicDamge;
	
	private int _strong;
	private int _intelligent;
	private int _aromor;
	private int _constitution;
	
	private int _fireDamge;
	private int _waterDamge;
	private int _natureDamge;

	private int _hpRecover;
	private int _mpRecover;
	/// <summary>
	/// Written by SetCurrentValue for Health and re-applied by ResetAttributes for Moral players in
	/// monster and boss rooms.
	/// </summary>
	private int _orginHealth;
	
	private string _model = string.Empty;

	private Animation _animation;
	private IRoundPlayerHud _playerHud;
	
	/// <summary>
	/// Subclasses fill this in InitializeStateMachine, and Receive switches between its states by
	/// name.
	/// </summary>
	private StateMachine _stateMachine = new StateMachine();
	
	/// <summary>
	/// These stay null until Init creates them.
	/// </summary>
	private PlayerDamgeAttribute _damgeAttribute;
	private PlayerMagicDamgeAttribute _magicAttribute;
	private PlayerHealthAttribute _healthAttribute;
	private PlayerDefenseAttribute _defenseAttribute;
	private PlayerHealthRecoverAttribute _healthRecoverAttribute;
	private PlayerManaRecoverAttribute _manaRecoverAttribute;

	/// <summary>
	/// Holds one buff per BuffId. Re-adding an id resets the stored instance instead of adding a
	/// second one.
	/// </summary>
	private System.Collections.Generic.Dictionary<long, BattleBuff> _buffs = new System.Collections.Generic.Dictionary<long, BattleBuff>();
	/// <summary>
	/// Maps a skill id to its remaining cooldown count. A key is present only while the skill is
	/// cooling down, which is all HasCd checks.
	/// </summary>
	private System.Collections.Generic.Dictionary<long, int> _skillCds = new System.Collections.Generic.Dictionary<long, int>();
	private System.Collections.Generic.List<long> _allSkillIds = new System.Collections.Generic.List<long>();	

	public GuardEventReceiver Receiver;

	public UserData UserData;
	
	public long Uid {
		set
		{
			_uid = value;
		}
		get
		{
			return _uid;
		}
	}
	
	private RoundPlayerAction _action;
	
	/// <summary>
	/// 自动行动
	/// </summary>
	public void AutoAction ()
	{
		if (_action == null){
			_action = new RoundPlayerAction (this);
		}
		
		_action.Play ();
		
		SkillId = _action.SkillId;
	}

	/// <summary>
	/// Sum of the positive amounts passed to SetHurt, while TotalHurt is the size of the negative
	/// ones.
	/// </summary>
	public int TotalHeal {
		get{
			return _healthAttribute.TotalHeal;
		}
	}
	
	public int TotalHurt {
		get{
			return _healthAttribute.TotalHurt;
		}
	}

	public virtual Camp PlayerCamp {
		get{
			return Camp.None;
		}
	}

	/// <summary>
	/// Backing field for Uid, the key used to look up DragonKnightData for Rebund, Speed and
	/// attribute calculations.
	/// </summary>
	long _uid;

	/// <summary>
	/// Sorts ascending by priority, then by id, and reverses, so the highest priority comes first
	/// and ties put the higher id first. Example: ids 10, 20, 30 with priorities 1, 3, 3 end as 30,
	/// 20, 10. Duplicate ids are kept.
	/// </summary>
	public void SetSkills (params long[] skillIds)
	{
		_allSkillIds.Clear ();
		for (int j = 0; j < skillIds.Length; j++) {
			_allSkillIds.Add (skillIds [j]);
		}
		_allSkillIds.Sort (CompareSkill);
		_allSkillIds.Reverse ();
	}

	/// <summary>
	/// Orders only by skillPriority from the active-talent table, with the id breaking ties, so
	/// both ids must have an entry there.
	/// </summary>
	private int CompareSkill (long a, long b)
	{
		var m_Data1 = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo (a);
		var m_Data2 = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo (b);
		var ac = ConfigManager.inst.DB_DragonKnightTalentActive.GetItemBySkillId (a);
		var bc = ConfigManager.inst.DB_DragonKnightTalentActive.GetItemBySkillId (b);
		if (ac.skillPriority == bc.skillPriority) {
			return a.CompareTo (b);
		}
		return ac.skillPriority.CompareTo (bc.skillPriority);
	}

	public System.Collections.Generic.List<long> GetAllSkills ()
	{
		return _allSkillIds;
	}

	public bool HasCd (long skillId)
	{
		return _skillCds.ContainsKey (skillId);
	}

	/// <summary>
	/// The HUD may be null, because every HUD helper below checks it before use.
	/// </summary>
	public void Startup (Animation animation, IRoundPlayerHud playerHud)
	{
		_animation = animation;
		_playerHud = playerHud;
		InitializeStateMachine ();
	}

	public abstract void Shutdown();
	
	public abstract void InitializeStateMachine ();
	
	
	/// <summary>
	/// Packet types not listed here are ignored. Each cast expects the packet's class to match its
	/// Type, and the HUD is refreshed after the state change so it shows the values left by the
	/// buff and cooldown steps.
	/// </summary>
	public void Receive (DragonKnightPacket packet)
	{
		switch (packet.Type) {
		// ResetBuffs ticks buffs down and drops finished ones before the HUD gets the buff list.
		case DragonKnightPacket.PacketType.Attack:
			ResetBuffs ();
			UpdateBuffs ();
			StateMacine.SetState ("guard_attack");
			
			UpdateManaHud ();
			UpdateCD ();
			break;	
			
		case DragonKnightPacket.PacketType.Rebound:
			// Only a health of zero or less changes state here. Otherwise the current state is
			// kept.
			if (Health <= 0) {
				StateMacine.SetState ("guard_death");
			} 
			UpdateManaHud ();
			UpdateHealthHud ();
			var packetRebound = packet as	DragonKnightPacketRebound;
			UpdateHealthAnimation (packetRebound.Result);
			
			break;
		case DragonKnightPacket.PacketType.UnderAttack:
			var packetUnderAttack = packet as	DragonKnightPacketUnderAttack;
			AddBuffs (packetUnderAttack.Result.Buffs);
			UpdateBuffs ();
			UpdateSkillCD ();
			StateMacine.SetState ("guard_under_attack");
			
			UpdateManaHud ();
			UpdateHealthHud ();
			UpdateHealthAnimation (packetUnderAttack.Result);
			break;
		// Existing cooldowns tick before the cast skill's cooldown is set, so a skill with cdTime
		// 3 stays at 3 after this packet and drops to 2 on the next tick.
		case DragonKnightPacket.PacketType.Spell:
			UpdateSkillCD ();
			AddSkillCD ();
			ResetBuffs ();
			UpdateBuffs ();
			StateMacine.SetState ("guard_spell");

			UpdateManaHud ();
			UpdateHealthHud ();
			UpdateCD ();
			break;
		case DragonKnightPacket.PacketType.Enhance:
			var packetEnhance = packet as	DragonKnightPacketEnhance;
			AddBuffs (packetEnhance.Result.Buffs);
			UpdateBuffs ();
			StateMacine.SetState ("guard_enhance");
			
			UpdateManaHud ();
			UpdateHealthHud ();
			UpdateHealthAnimation (packetEnhance.Result);
			break;
		}
	}

	/// <summary>
	/// Uses the same cooldown order as a Spell packet, without a state change or HUD refresh.
	/// </summary>
	public void ResetRoundPlayerState ()
	{
		UpdateSkillCD ();
		AddSkillCD ();
		ResetBuffs ();
	}

	/// <summary>
	/// Unsubscribes itself so the battle is started only once per subscription.
	/// </summary>
	void OnTutorialFinished ()
	{
		BattleManager.Instance.Start ();
		TutorialManager.Instance.onTutotialFinished -= OnTutorialFinished;
	}
	
	private void UpdateCD ()
	{
		if (_playerHud != null) {
			_playerHud.DecreaseCDTime ();
		}
	}
	
	private void UpdateBuffs ()
	{
		if (_playerHud != null) {
			_playerHud.SetBuffs (GetAllBuffs ());
		}
	}
	
	/// <summary>
	/// Example: Health 30 of HealthMax 120 gives a bar progress of 0.25.
	/// </summary>
	private void UpdateHealthHud ()
	{
		if (_playerHud != null) {
			float progress = Health / (float)HealthMax;
			
			_playerHud.SetHealthProgress (progress);
			_playerHud.SetHealthNumber (Health,HealthMax);
		}
	}

	/// <summary>
	/// Miss and None keep white. A positive value is shown as a gain, and zero or a negative value
	/// as a loss.
	/// </summary>
	private void UpdateHealthAnimation (RoundResult result)
	{
		if (result == null)
			return;
		
		if (_playerHud != null) {
			Color animationColor = Color.white;
			switch (result.Type){
			case RoundResult.ResultType.NormalDamage:
				animationColor = Color.white;
				break;
				
			case RoundResult.ResultType.SkillDamage:
				animationColor = Color.yellow;
				break;
				
			case RoundResult.ResultType.Rebound:
				animationColor = Color.yellow;
				break;
				
			case RoundResult.ResultType.Heal:
				animationColor = Color.green;
				break;
			}
			
			int value = result.Value;
			if (value > 0) {
				_playerHud.SetIncreaseHealth (value,animationColor);
			}else{
				_playerHud.SetDecreaseHealth (value,animationColor);
			}
		}	
	}

	private void UpdateManaHud ()
	{
		if (_playerHud != null) {
			float progress = Mana / (float)ManaMax;
			_playerHud.SetManaProgress (progress);
			_playerHud.SetManaNumber (Mana,ManaMax);
		}
	}
	
	/// <summary>
	/// Each AddBuff rebuilds all attributes, so a list of n buffs causes n rebuilds.
	/// </summary>
	public void AddBuffs (System.Collections.Generic.List<BattleBuff> buffs)
	{
		for (int i = 0; i < buffs.Count; i++) {
			AddBuff (buffs [i]);
		}
	}
	
	public bool CanAttack (long skillId)
	{
		return true;
	}

	/// <summary>
	/// The amount is recorded in the health attribute's change list, where negative values lower
	/// current health.
	/// </summary>
	public void SetHurt (int damge)
	{
		_healthAttribute.AddValue (damge);
	}
	
	public int HPRecover {
		get {
			return _hpRecover;
		}
		set {
			_hpRecover = value;
		}
	}
	
	public int MPRecover {
		get {
			return _mpRecover;
		}
		set {
			_mpRecover = value;
		}
	}
	
	public long SkillId {
		set {
			_skillId = value;
		}
		get {
			return _skillId;
		}
	}

	public int OrignHealth {
		get {
			return _orginHealth;
		}
		set {
			_orginHealth = value;
		}
	}
	
	public int Strong {
		get {
			return _strong;
		}
		set {
			_strong = value;
		}
	}
	
	public int Aromor {
		get {
			return _aromor;
		}
		set {
			_aromor = value;
		}
	}
	
	public int FireDamge {
		get {
			return _fireDamge;
		}
		set {
			_fireDamge = value;
		}
	}
	
	public int WaterDamge {
		get {
			return _waterDamge;
		}
		set {
			_waterDamge = value;
		}
	}
	
	public int NatureDamge {
		get {
			return _natureDamge;
		}
		set {
			_natureDamge = value;
		}
	}
	
	public int Constitution {
		get {
			return _constitution;
		}
		set {
			_constitution = value;
		}
	}
	
	public int Intelligent {
		get {
			return _intelligent;
		}
		set {
			_intelligent = value;
		}
	}
	
	
	public long PlayerId {
		get {
			return _playerId;
		}
		set {
			_playerId = value;
		}
	}
	
	/// <summary>
	/// The setter writes only the raw field that Init uses, while the getter reads the health
	/// attribute.
	/// </summary>
	public int Health {
		get {
			return _healthAttribute.CurrentValue;
		}
		set {
			_health = value;
		}
	}
	
	public int HealthMax {
		get {
			return _healthAttribute.MaxValue;
		}
		set {
			_healthMax = value;
		}
	}
	
	public bool IsDead {
		get {		
			return Health <= 0;
		}
	}
	
	public bool IsAlive {
		get {	
			return !IsDead;
		}
	}
	
	public int Damge {
		get {
			return _damgeAttribute.CurrentValue;
		}
		set {
			_damge = value;
		}
	}
	
	public int MagicDamge {
		get {
			return _magicAttribute.CurrentValue;
		}
		set {
			_magicDamge = value;
		}
	}
	
	public int Defense {
		get {
			return _defenseAttribute.CurrentValue;
		}
		set {
			_defense = value;
		}
	}
	
	/// <summary>
	/// Looks up DragonKnightData on every read. When the data is found, the raw value is adjusted
	/// out of battle with no buffs.
	/// </summary>
	public int Rebund {
		get {
			bool isEvil = PlayerCamp == Camp.Evil;
			DragonKnightData dkData = DBManager.inst.DB_DragonKnight.GetDragonKnightData(Uid);
			if (dkData != null) {
				return AttributeCalcHelper.Instance.CalcAttributeOutBattle(_rebund, DragonKnightAttibute.Type.Rebund, isEvil, null,dkData);
			}
			return _rebund;
		}
		set {
			_rebund = value;
		}
	}
	
	public int Speed {
		get {
			bool isEvil = PlayerCamp == Camp.Evil;
			DragonKnightData dkData = DBManager.inst.DB_DragonKnight.GetDragonKnightData(Uid);
			if (dkData != null) {
				return AttributeCalcHelper.Instance.CalcAttributeOutBattle(_speed, DragonKnightAttibute.Type.Speed, isEvil, null, dkData);
			}
			return _speed;
		}
		set {
			_speed = value;
		}
	}
	
	/// <summary>
	/// Clamps to ManaMax only when ManaMax is nonzero. With ManaMax 100, setting 130 stores 100,
	/// and with ManaMax 0 nothing is capped. Negative values are stored as given.
	/// </summary>
	public int Mana {
		get {
			return _mana;
		}
		set {
			_mana = value;
			
			if (ManaMax != 0 && _mana > ManaMax) {
				_mana = ManaMax;
			}
		}
	}
	
	public int ManaMax {
		get {
			return _manaMax;
		}
		set {
			_manaMax = value;
		}
	}
	
	public string Model {
		get {
			return _model;
		}
		set {
			_model = value;
		}
	}
	
	public Animation Animation {
		get {
			return _animation;
		}
	}
	
	public IRoundPlayerHud PlayerHud {
		get {
			return _playerHud;
		}
	}
	
	public StateMachine StateMacine {
		get {
			return _stateMachine;
		}
	}
	
	public override string ToString ()
	{
		return string.Format ("[RoundPlayer: RoundPlayer={0}, SkillId={1}, PlayerId={2}, Health={3}, Damge={4}, Defense={5}, Rebund={6}, Speed={7}, Mana={8}]", GetType ().Name, SkillId, PlayerId, Health, Damge, Defense, Rebund, Speed, Mana);
	}
	
	/// <summary>
	/// Rebuilds attributes after every insert or reset, so stat getters reflect the new buff at
	/// once.
	/// </summary>
	public void AddBuff (BattleBuff buff)
	{
		if (_buffs.ContainsKey (buff.BuffId)) {
			_buffs [buff.BuffId].Reset (buff);
		}else{
			_buffs.Add (buff.BuffId, buff);
		}
	
		ResetAttributes ();
	}

	/// <summary>
	/// Does not rebuild attributes, so buff effects already folded into them remain until the next
	/// ResetAttributes.
	/// </summary>
	public void ClearBuff ()
	{
		_buffs.Clear ();
	}
	
	/// <summary>
	/// Builds a new list on each call, skipping null entries and sorting by CTime ascending.
	/// </summary>
	public System.Collections.Generic.List<BattleBuff> GetAllBuffs ()
	{
		System.Collections.Generic.List<BattleBuff> buffs = new System.Collections.Generic.List<BattleBuff> ();
		foreach (var item in _buffs.Values) {
			if (item != null){
				buffs.Add (item);
			}
		}
		buffs.Sort (Compare);
		return buffs;
	}

	int Compare (BattleBuff a, BattleBuff b)
	{
		return a.CTime.CompareTo (b.CTime);
	}

	public virtual void SmallRoundStart ()
	{
		
	}
	
	/// <summary>
	/// Works from the current SkillId. Unknown skills and skills with cdTime of zero or less get no
	/// entry, and an existing entry is overwritten with the full cooldown.
	/// </summary>
	private void AddSkillCD ()
	{
		DragonKnightTalentInfo data = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo (SkillId);
		if (data == null) {
			return;
		}
		if (data.cdTime <= 0) {
			return;
		}
		if (_skillCds.ContainsKey (SkillId)) {
			_skillCds [SkillId] = data.cdTime;
		} else {
			_skillCds.Add (SkillId, data.cdTime);
		}
	}
	
	/// <summary>
	/// An unknown skill returns false. With manaCost 20 and Mana 20 the check passes.
	/// </summary>
	public bool CheckMp (long skillId)
	{
		DragonKnightTalentInfo data = ConfigManager.inst.DB_DragonKnightTalent.GetDragonKnightTalentInfo (skillId);
		if (data == null) {
			return false;
		}
		return data.manaCost <= Mana;
	}
	
	/// <summary>
	/// Iterates over a copy of the keys because the loop writes to the dictionary. Example: a count
	/// of 1 reaches 0 and is removed, while a count of 3 becomes 2.
	/// </summary>
	protected void UpdateSkillCD ()
	{
		if (_skillCds.Count > 0) {
			System.Collections.Generic.List<long> cdKeys = new System.Collections.Generic.List<long> ();
			foreach (var key in new System.Collections.Generic.List<long> (_skillCds.Keys)) {
				int cd = _skillCds [key];
				cd--;
				if (cd <= 0) {
					cdKeys.Add (key);
				} else {
					_skillCds [key] = cd;
				}
			}
			
			for (int i = 0; i < cdKeys.Count; i++) {
				_skillCds.Remove (cdKeys [i]);
			}
		}
	}

	/// <summary>
	/// Finished ids are collected and removed after the loop, since the dictionary cannot change
	/// during enumeration. Attributes are rebuilt only when something expired.
	/// </summary>
	protected void ResetBuffs ()
	{
		System.Collections.Generic.List<long> results = new System.Collections.Generic.List<long> ();
		foreach (BattleBuff item in _buffs.Values) {
			if (item != null) {
				item.Attenuation ();
			}
			if (item.IsFinish ()) {
				results.Add (item.BuffId);
			}
		}
		for (int i = 0; i < results.Count; i++) {
			_buffs.Remove (results [i]);
		}
		if (results.Count > 0) {
			ResetAttributes ();
		}
	}
	
	public void RoundFinish ()
	{
		OnRoundFinish ();
	}

	/// <summary>
	/// Each Reset recomputes from current buffs. The Moral health restore reads the current room's
	/// type, and the player's battle log entry is cleared afterward.
	/// </summary>
	protected void ResetAttributes ()
	{
		_damgeAttribute.Reset ();
		_magicAttribute.Reset ();
		_healthAttribute.Reset ();
		_defenseAttribute.Reset ();
		_manaRecoverAttribute.Reset ();
		_healthRecoverAttribute.Reset ();
		if (PlayerCamp == Camp.Moral){
			if (DragonKnightSystem.Instance.RoomManager.CurrentRoom.RoomType == "monster" || DragonKnightSystem.Instance.RoomManager.CurrentRoom.RoomType == "boss") {
				_healthAttribute.SetCurrentValue (_orginHealth);
			}
		}
		
		BattleManager.Instance.SetPlayerLog (string.Empty, PlayerId);
	}
	
	protected virtual void OnRoundFinish ()
	{
	
	}
	
	/// <summary>
	/// Must run after the raw stat setters, because each Setup copies the raw field at this moment.
	/// </summary>
	public void Init ()
	{
		_damgeAttribute = new PlayerDamgeAttribute (this);
		_damgeAttribute.Setup (_damge);
	
		_magicAttribute = new PlayerMagicDamgeAttribute (this);
		_magicAttribute.Setup (_magicDamge);
		
		_healthAttribute = new PlayerHealthAttribute (this);
		_healthAttribute.Setup (_health,_healthMax);
	
		_defenseAttribute = new PlayerDefenseAttribute (this);
		_defenseAttribute.Setup (_defense);
		
		_manaRecoverAttribute = new PlayerManaRecoverAttribute (this);
		_manaRecoverAttribute.Setup (_mpRecover);
	
		_healthRecoverAttribute = new PlayerHealthRecoverAttribute (this);
		_healthRecoverAttribute.Setup (_hpRecover);
	}

	/// <summary>
	/// Only Health and MP are handled. Health also becomes the original health used by
	/// ResetAttributes, and MP is written straight to the field without the Mana setter's cap.
	/// </summary>
	public void SetCurrentValue (DragonKnightAttibute.Type type, int value)
	{
		if (type != DragonKnightAttibute.Type.Health && type != DragonKnightAttibute.Type.MP) {
			return;
		}

		if (type == DragonKnightAttibute.Type.Health) {
			_orginHealth = value;
			_healthAttribute.SetCurrentValue (value);
		}
		if (type == DragonKnightAttibute.Type.MP) {
			_mana = value;
		}
	}
	#endregion 角色属性方法
}
