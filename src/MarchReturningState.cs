/*
 * Return-leg movement state. For a rally march, Prepare checks whether the rally's attack march
 * still exists; if it does, the path is removed, the view hidden and needToReset set. Each tick
 * then re-checks until that march is gone, and only then runs the normal setup. Arrival plays a
 * return sound, and marches owned by another player are hidden when they arrive.
 */
using DB;
using UnityEngine;

public class MarchReturningState : MarchBaseState
{
	private bool needToReset;

	public override string Key
	{
		get
		{
			return "march_returing";
		}
	}

	protected override void OnStateEnd()
	{
		MarchData.MarchType marchType = base.StateData.marchType;
		if (marchType == MarchData.MarchType.scout)
		{
			AudioManager.Instance.PlaySound("sfx_kingdom_scout_return", false);
		}
		else
		{
			AudioManager.Instance.PlaySound("sfx_march_returned", false);
		}
	}

	protected override void Prepare()
	{
		if (base.StateData.marchData != null)
		{
			if (base.StateData.marchData.rallyId > 0L)
			{
				bool rallyAttackMarch = GameEngine.Instance.marchSystem.GetRallyAttackMarch(base.StateData.marchData.rallyId);
				if (rallyAttackMarch)
				{
					this.needToReset = true;
					base.Controler.DestoryPath();
					// rallyAttackMarch is true in this branch, so this call always hides the view.
					NGUITools.SetActive(base.Controler.gameObject, !rallyAttackMarch);
				}
				else
				{
					base.Prepare();
				}
				return;
			}
		}
		base.Prepare();
	}

	protected override void OnProcessHandler()
	{
		base.OnProcessHandler();
		// Movement still runs each tick while waiting. needToReset is cleared before base Prepare,
		// so that setup runs only once.
		if (this.needToReset)
		{
			bool rallyAttackMarch = GameEngine.Instance.marchSystem.GetRallyAttackMarch(base.StateData.marchData.rallyId);
			if (!rallyAttackMarch)
			{
				this.needToReset = false;
				base.Prepare();
			}
		}
	}

	protected override void OnMoveFinished()
	{
		if (base.Controler != null && base.Controler.marchData != null && base.Controler.marchData.ownerUid != PlayerData.inst.uid)
		{
			base.Controler.DestoryPath();
			base.Controler.HideClickCollider();
			NGUITools.SetActive(base.Controler.gameObject, false);
		}
	}
}
