using DB;
using UnityEngine;

/// <summary>
/// Attack phase of a march. It plays the attack once, waits until the action completes or 10
/// seconds pass, then hands off to finish or returning.
/// </summary>
public class MarchActionState : MarchBaseState
{
	public override string Key
	{
		get
		{
			return "march_action";
		}
	}

	private bool actionComplete;

	private float time;

	protected override void Prepare()
	{
		this.time = 0f;
		base.Controler.DestoryPath();
		base.Controler.HideClickCollider();
		NGUITools.SetActive(base.Controler.gameObject, false);
		// Alliance fortress and rally attacks on a fortress not held by the target alliance skip
		// the attack animation.
		bool isAcMarch = base.StateData.marchData.IsAcMarch;
		if (isAcMarch)
		{
			bool flag = base.StateData.marchType == MarchData.MarchType.fortress_attack || base.StateData.marchType == MarchData.MarchType.rally_attack;
			if (flag)
			{
				bool flag2 = !AllianceBuildUtils.IsSomeAllianceTroop(TileType.AllianceFortress, base.StateData.marchData.targetLocation, base.StateData.marchData.targetAllianceId);
				if (flag2)
				{
					this.actionComplete = true;
					return;
				}
			}
		}
		switch (base.StateData.marchType)
		{
		case MarchData.MarchType.city_attack:
		case MarchData.MarchType.encamp_attack:
		case MarchData.MarchType.monster_attack:
		case MarchData.MarchType.gve_rally_attack:
		case MarchData.MarchType.attack:
		case MarchData.MarchType.world_boss_attack:
			this.NormalAttack();
			break;
		case MarchData.MarchType.rally_attack:
			bool isWonderOrTower = base.StateData.marchData.IsWonderOrTower;
			if (isWonderOrTower)
			{
				this.actionComplete = true;
			}
			else
			{
				this.NormalAttack();
			}
			break;
		case MarchData.MarchType.fortress_attack:
			bool isCanAttackFortress = base.StateData.isCanAttackFortress;
			if (isCanAttackFortress)
			{
				this.NormalAttack();
			}
			else
			{
				this.actionComplete = true;
			}
			break;
		default:
			this.actionComplete = true;
			break;
		}
	}

	private void NormalAttack()
	{
		// An encamping or gathering march that starts in this state (for example after a reload)
		// skips the attack and is hidden.
		bool flag = base.StateData.marchState == MarchData.MarchState.encamping || base.StateData.marchState == MarchData.MarchState.gathering;
		if (flag)
		{
			bool isInitState = base.IsInitState;
			if (isInitState)
			{
				NGUITools.SetActive(base.Controler.gameObject, false);
				this.actionComplete = true;
				return;
			}
		}
		this.time = Time.time;
		NGUITools.SetActive(base.Controler.gameObject, true);
		this.actionComplete = false;
		base.Controler.AttackAction();
		AudioManager.Instance.PlaySound("sfx_march_attacking", false);
		// Each AddAttacker here is paired with RemoveAttacker in OnExit.
		PVPSystem.Instance.Controller.AddAttacker(base.StateData.marchId, base.StateData.targetLocation);
	}

	public override void OnExit()
	{
		base.OnExit();
		PVPSystem.Instance.Controller.RemoveAttacker(base.StateData.marchId, base.StateData.targetLocation);
	}

	private void ActionAnimationComplete()
	{
		this.actionComplete = true;
	}

	protected override void OnProcessHandler()
	{
		bool flag = base.Controler == null || base.Controler.marchData == null || base.Controler.gameObject == null;
		if (!flag)
		{
			// While an attack is running, time is non-zero. Nothing proceeds until 10 seconds have
			// passed, so the completion comes from the timeout.
			bool flag2 = this.time > 0f;
			if (flag2)
			{
				bool flag3 = Time.time - this.time >= 10f;
				if (flag3)
				{
					this.actionComplete = true;
				}
				else
				{
					return;
				}
			}
			bool flag4 = !this.actionComplete;
			if (!flag4)
			{
				bool flag5 = this.actionComplete && (base.StateData.marchType == MarchData.MarchType.attack || base.StateData.marchType == MarchData.MarchType.encamp_attack || base.StateData.marchType == MarchData.MarchType.gather_attack) && (base.StateData.marchData.state == MarchData.MarchState.encamping || base.StateData.marchData.state == MarchData.MarchState.gathering);
				if (flag5)
				{
					NGUITools.SetActive(base.Controler.gameObject, false);
				}
				// Solo marches advance at once. Rally members wait for RallyIsDone unless they are
				// rally-type attacks, which force completion.
				bool flag6 = base.StateData.marchData.rallyId <= 0L && !base.StateData.isFortressAttack;
				if (flag6)
				{
					this.ChangeState();
				}
				else
				{
					bool flag7 = base.StateData.marchData.rallyId > 0L && !base.StateData.isFortressAttack;
					if (flag7)
					{
						bool rallyAttack = this.RallyAttack;
						if (rallyAttack)
						{
							this.ForceDone();
							return;
						}
						bool flag8 = base.Controler.RallyIsDone();
						if (flag8)
						{
							this.ChangeState();
						}
					}
					else
					{
						bool isFortressAttack = base.StateData.isFortressAttack;
						if (isFortressAttack)
						{
							this.ChangeState();
						}
					}
				}
			}
		}
	}

	private bool RallyAttack
	{
		get
		{
			return base.StateData.marchType == MarchData.MarchType.rally_attack || base.StateData.marchType == MarchData.MarchType.gve_rally_attack || base.StateData.marchType == MarchData.MarchType.rab_rally_attack;
		}
	}

	/// <summary>
	/// Guards ForceDone so MarchDoneHandler is called at most once from there.
	/// </summary>
	private bool flag;

	private void ForceDone()
	{
		bool flag = !this.flag;
		if (flag)
		{
			GameEngine.Instance.marchSystem.MarchDoneHandler(base.Controler.marchData.rallyId, base.Controler.rallyJoinMarchId);
			this.flag = true;
		}
		this.ChangeState();
	}

	/// <summary>
	/// If neither finish nor returning data exist yet, the view is hidden and the state stays put
	/// until later data arrive.
	/// </summary>
	private void ChangeState()
	{
		bool flag = base.Controler == null;
		if (!flag)
		{
			bool flag2 = base.Controler.marchData == null;
			if (!flag2)
			{
				bool flag3 = base.Controler.HasFinishStateData();
				if (flag3)
				{
					bool rallyAttack = this.RallyAttack;
					if (rallyAttack)
					{
						GameEngine.Instance.marchSystem.MarchDoneHandler(base.Controler.marchData.rallyId, base.Controler.rallyJoinMarchId);
					}
					base.Controler.SetFinishState();
				}
				else
				{
					bool flag4 = base.Controler.HasReturingStateData();
					if (flag4)
					{
						base.Controler.NextState();
					}
					else
					{
						bool flag5 = base.Controler.gameObject != null;
						if (flag5)
						{
							NGUITools.SetActive(base.Controler.gameObject, false);
						}
					}
				}
			}
		}
	}
}
