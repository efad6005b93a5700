/*
 * Base of the march view states. It holds the controller, the per-state data and flags, and by
 * default moves the view along a straight line timed by server time. OnEnter either has the
 * controller build the march view, with Prepare as the callback and the returned troop length
 * stored, or calls Prepare directly when a subclass opts out. OnProcess is the per-tick entry that
 * routes to the overridable OnProcessHandler. Move fires the OnMoveFinished and OnStateEnd hooks.
 */
using System;
using System.Collections;
using DB;
using UnityEngine;

public class MarchBaseState : IMarchBaseState, IState
{
	private MarchViewControler _controler;

	private bool isInitState;

	private Hashtable _data = new Hashtable();

	private const float MIN_DISTANCE = 1f;

	public virtual string Key
	{
		get
		{
			return "march_action";
		}
	}

	public MarchViewControler Controler
	{
		get
		{
			return this._controler;
		}
		set
		{
			this._controler = value;
		}
	}

	public bool IsInitState
	{
		get
		{
			return this.isInitState;
		}
		set
		{
			this.isInitState = value;
		}
	}

	public Hashtable Data
	{
		get
		{
			return this._data;
		}
		set
		{
			this._data = value;
		}
	}

	private MarchViewControler.Data _stateData;

	public MarchViewControler.Data StateData
	{
		get
		{
			return this._stateData;
		}
		set
		{
			this._stateData = value;
		}
	}

	private bool _ready;

	public bool IsReady
	{
		get
		{
			return this._ready;
		}
		set
		{
			this._ready = value;
		}
	}

	public virtual void OnEnter()
	{
		if (this.NeedSetUpMarchView())
		{
			this._stateData.troopLength = this.Controler.SetUpMarchView(this.StateData, new Action(this.Prepare));
		}
		else
		{
			this.Prepare();
		}
	}

	protected virtual bool NeedSetUpMarchView()
	{
		return true;
	}

	/// <summary>
	/// The default setup shows the view at the start position, faces it along dirV3, builds the
	/// path and starts the move animation.
	/// </summary>
	protected virtual void Prepare()
	{
		if (null != this.Controler)
		{
			NGUITools.SetActive(this.Controler.gameObject, true);
			this.Controler.ShowClickCollider();
			this.Controler.ShowAt(this.StateData.startPosition);
			this.Controler.Rotate(this.StateData.dirV3);
			this.Controler.CreatePath();
			this.Controler.MoveAction();
		}
	}

	protected virtual void OnProcessHandler()
	{
		this.Move();
	}

	public void OnProcess()
	{
		this.OnProcessHandler();
	}

	private bool pause;

	private bool isFinish;

	protected void Move()
	{
		// pause latches once the controller, its march data or its game object is gone. Nothing in
		// this class resets it, so movement stops for good.
		if (!this.pause)
		{
			if (this.Controler == null || this.Controler.marchData == null || this.Controler.gameObject == null)
			{
				this.pause = true;
			}
			else
			{
				if (NetServerTime.inst.UpdateTime < this.StateData.endTime)
				{
					if (NetServerTime.inst.UpdateTime > this.StateData.startTime)
					{
						// Progress is elapsed time over total duration. For example, start 100,
						// end 200 and now 150 give 0.5, which places the view halfway from start
						// to target.
						double progress = (float)(NetServerTime.inst.UpdateTime - this.StateData.startTime) / (this.StateData.endTime - this.StateData.startTime);
						this.Controler.transform.position = Vector3.Lerp(this.StateData.startPosition, this.StateData.moveTargetPosition, (float)progress);
						return;
					}
				}
				// This is reached after the end time, or at once when the duration is zero or
				// negative. Before the start time of a valid span, nothing moves.
				if (NetServerTime.inst.UpdateTime >= this.StateData.endTime || this.StateData.endTime <= this.StateData.startTime)
				{
					// isFinish makes OnMoveFinished fire only once. The snap and hand-off below
					// repeat every tick until a next state exists.
					if (!this.isFinish)
					{
						this.isFinish = true;
						this.OnMoveFinished();
					}
					// The view snaps onto the target only when it is more than MIN_DISTANCE (1
					// unit) away.
					if (Vector3.Distance(this.Controler.transform.localPosition, this.StateData.moveTargetPosition) > MIN_DISTANCE)
					{
						this.Controler.transform.localPosition = this.StateData.moveTargetPosition;
					}
					if (this.Controler.HasNextState())
					{
						this.OnStateEnd();
						this.Controler.NextState();
					}
					else
					{
						if (this.Controler.marchData.IsNpcMarch)
						{
							NGUITools.SetActive(this.Controler.gameObject, false);
						}
					}
				}
			}
		}
	}

	protected virtual void OnMoveFinished()
	{
	}

	protected virtual void OnStateEnd()
	{
	}

	public virtual void OnExit()
	{
	}

	public void Dispose()
	{
		this.Controler = null;
		this.Data = null;
	}
}
