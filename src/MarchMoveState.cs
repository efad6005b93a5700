/*
 * Outbound movement state that adds sounds on top of the base straight-line move. Prepare plays a
 * start sound chosen by march type: scout, gather or trade, or any other type. OnStateEnd plays an
 * arrival sound only for gather and scout marches.
 */
using DB;

public class MarchMoveState : MarchBaseState
{
	public override string Key
	{
		get
		{
			return "march_move";
		}
	}

	protected override void Prepare()
	{
		base.Prepare();
		MarchData.MarchType marchType = base.StateData.marchType;
		if (marchType != MarchData.MarchType.scout)
		{
			if (marchType != MarchData.MarchType.gather && marchType != MarchData.MarchType.trade)
			{
				AudioManager.Instance.PlaySound("sfx_march_begin", false);
			}
			else
			{
				AudioManager.Instance.PlaySound("sfx_march_resources", false);
			}
		}
		else
		{
			AudioManager.Instance.PlaySound("sfx_kingdom_scout_begin", false);
		}
	}

	protected override void OnProcessHandler()
	{
		base.OnProcessHandler();
		// A rally march that is still moving switches to its recall handling once the controller
		// reports the rally done and return data exists.
		if (base.StateData.marchType == MarchData.MarchType.rally && base.Controler.RallyIsDone() && base.Controler.HasReturingStateData())
		{
			base.Controler.RecallHandler();
		}
	}

	protected override void OnStateEnd()
	{
		MarchData.MarchType marchType = base.StateData.marchType;
		if (marchType != MarchData.MarchType.gather)
		{
			if (marchType == MarchData.MarchType.scout)
			{
				AudioManager.Instance.PlaySound("sfx_kingdom_scout_arrive", false);
			}
		}
		else
		{
			AudioManager.Instance.PlaySound("sfx_march_arrive", false);
		}
	}
}
