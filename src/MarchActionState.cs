/*
 * Attack phase of a march's view state machine. Prepare hides the march and decides whether an
 * attack animation plays; if none does, actionComplete is set at once. Once an attack starts, each
 * tick of OnProcessHandler waits ten seconds. It then hands off to the finish or returning state,
 * and a rally attack first reports the rally as done. While attacking, the march is registered
 * with the PVP controller, and OnExit removes it.
 */
using DB;
using UnityEngine;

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
		// For alliance marches attacking a fortress or as a rally, the action completes without
		// animation when the alliance-fortress check at the target location fails. The switch
		// below is then skipped.
		if (base.StateData.marchData.IsAcMarch)
		{
			if (base.StateData.marchType == MarchData.MarchType.fortress_attack || base.StateData.marchType == MarchData.MarchType.rally_attack)
			{
				if (!AllianceBuildUtils.IsSomeAllianceTroop(TileType.AllianceFortress, base.StateData.marchData.targetLocation, base.StateData.marchData.targetAllianceId))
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
			if (base.StateData.marchData.IsWonderOrTower)
			{
				this.actionComplete = true;
			}
			else
			{
				this.NormalAttack();
			}
			break;
		case MarchData.MarchType.fortress_attack:
			if (base.StateData.isCanAttackFortress)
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
		// When this is the initial state and the march is already encamping or gathering, no
		// attack is replayed: the view stays hidden and the action completes.
		if (base.StateData.marchState == MarchData.MarchState.encamping || base.StateData.marchState == MarchData.MarchState.gathering)
		{
			if (base.IsInitState)
			{
				NGUITools.SetActive(base.Controler.gameObject, false);
				this.actionComplete = true;
				return;
			}
		}
		// A time above 0 arms the ten-second wait in OnProcessHandler. Prepare resets it to 0, so
		// paths that never attack skip the wait.
		this.time = Time.time;
		NGUITools.SetActive(base.Controler.gameObject, true);
		this.actionComplete = false;
		base.Controler.AttackAction();
		AudioManager.Instance.PlaySound("sfx_march_attacking", false);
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
		if (!(base.Controler == null || base.Controler.marchData == null || base.Controler.gameObject == null))
		{
			// This check comes before the actionComplete test, so a started attack always lasts at
			// least ten seconds. For example, an attack started at Time.time 100 makes every tick
			// return until 110, and then actionComplete is forced true.
			if (this.time > 0f)
			{
				if (Time.time - this.time >= 10f)
				{
					this.actionComplete = true;
				}
				else
				{
					return;
				}
			}
			if (this.actionComplete)
			{
				// Attack, encamp and gather attacks whose march has ended up encamping or
				// gathering hide their view here.
				if (this.actionComplete && (base.StateData.marchType == MarchData.MarchType.attack || base.StateData.marchType == MarchData.MarchType.encamp_attack || base.StateData.marchType == MarchData.MarchType.gather_attack) && (base.StateData.marchData.state == MarchData.MarchState.encamping || base.StateData.marchData.state == MarchData.MarchState.gathering))
				{
					NGUITools.SetActive(base.Controler.gameObject, false);
				}
				// There are three routes here. A march that is neither in a rally nor a fortress
				// attack changes state right away. A rally member of a rally-attack type forces
				// the done handling, and other rally marches wait until the controller reports the
				// rally done. Fortress attacks change state directly.
				if (base.StateData.marchData.rallyId <= 0L && !base.StateData.isFortressAttack)
				{
					this.ChangeState();
				}
				else
				{
					if (base.StateData.marchData.rallyId > 0L && !base.StateData.isFortressAttack)
					{
						if (this.RallyAttack)
						{
							this.ForceDone();
							return;
						}
						if (base.Controler.RallyIsDone())
						{
							this.ChangeState();
						}
					}
					else
					{
						if (base.StateData.isFortressAttack)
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

	private bool marchDoneHandled;

	/// <summary>
	/// marchDoneHandled limits the MarchDoneHandler call to once per state instance, while the
	/// state change is attempted on every call.
	/// </summary>
	private void ForceDone()
	{
		if (!this.marchDoneHandled)
		{
			GameEngine.Instance.marchSystem.MarchDoneHandler(base.Controler.marchData.rallyId, base.Controler.rallyJoinMarchId);
			this.marchDoneHandled = true;
		}
		this.ChangeState();
	}

	/// <summary>
	/// Finish data takes priority over returning data. When neither exists the view is hidden, and
	/// because actionComplete stays true, the next tick tries again.
	/// </summary>
	private void ChangeState()
	{
		if (base.Controler != null)
		{
			if (base.Controler.marchData != null)
			{
				if (base.Controler.HasFinishStateData())
				{
					if (this.RallyAttack)
					{
						GameEngine.Instance.marchSystem.MarchDoneHandler(base.Controler.marchData.rallyId, base.Controler.rallyJoinMarchId);
					}
					base.Controler.SetFinishState();
				}
				else
				{
					if (base.Controler.HasReturingStateData())
					{
						base.Controler.NextState();
					}
					else
					{
						if (base.Controler.gameObject != null)
						{
							NGUITools.SetActive(base.Controler.gameObject, false);
						}
					}
				}
			}
		}
	}
}
