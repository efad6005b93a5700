/*
 * Final march state. It hides the view without building it. On a later tick, once the march system
 * reports ready, it disposes the controller's owner a single time, guarded by isRemove.
 */
using DB;
using UnityEngine;

public class MarchDoneState : MarchBaseState
{
	public override string Key
	{
		get
		{
			return "march_done";
		}
	}

	protected override void Prepare()
	{
		NGUITools.SetActive(base.Controler.gameObject, false);
	}

	private bool isRemove;

	private void DoneHandler()
	{
		if (!this.isRemove && GameEngine.Instance.marchSystem.IsReady)
		{
			this.isRemove = true;
			if (base.Controler != null)
			{
				base.Controler.owner.Dispose();
			}
		}
	}

	protected override void OnProcessHandler()
	{
		this.DoneHandler();
	}

	protected override bool NeedSetUpMarchView()
	{
		return false;
	}
}
