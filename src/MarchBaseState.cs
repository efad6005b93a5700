using System;
using System.Collections;
using DB;
using UnityEngine;

/// <summary>
/// Base march state. It places the view, draws the path and moves the troop by server time between
/// startTime and endTime.
/// </summary>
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
		bool flag = this.NeedSetUpMarchView();
		if (flag)
		{
			// Prepare runs only after the view has been set up, as the callback of SetUpMarchView.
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

	protected virtual void Prepare()
	{
		bool flag = null == this.Controler;
		if (!flag)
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
		bool flag = this.pause;
		if (!flag)
		{
			// A destroyed controller or missing data pauses this state permanently.
			bool flag2 = this.Controler == null || this.Controler.marchData == null || this.Controler.gameObject == null;
			if (flag2)
			{
				this.pause = true;
			}
			else
			{
				bool flag3 = NetServerTime.inst.UpdateTime < this.StateData.endTime;
				if (flag3)
				{
					bool flag4 = NetServerTime.inst.UpdateTime > this.StateData.startTime;
					if (flag4)
					{
						// Fraction of the trip elapsed. For example, with start at 100, end at 200
						// and now at 150, it gives 0.5, halfway along the path.
						double num = (float)(NetServerTime.inst.UpdateTime - this.StateData.startTime) / (this.StateData.endTime - this.StateData.startTime);
						this.Controler.transform.position = Vector3.Lerp(this.StateData.startPosition, this.StateData.moveTargetPosition, (float)num);
						return;
					}
				}
				// A zero or negative duration counts as arrived, which avoids dividing by zero.
				bool flag5 = NetServerTime.inst.UpdateTime >= this.StateData.endTime || this.StateData.endTime <= this.StateData.startTime;
				if (flag5)
				{
					bool flag6 = !this.isFinish;
					if (flag6)
					{
						// isFinish makes OnMoveFinished fire once even though this branch repeats
						// every frame.
						this.isFinish = true;
						this.OnMoveFinished();
					}
					// Snaps to the target only when it is off by more than MIN_DISTANCE.
					bool flag7 = Vector3.Distance(this.Controler.transform.localPosition, this.StateData.moveTargetPosition) > 1f;
					if (flag7)
					{
						this.Controler.transform.localPosition = this.StateData.moveTargetPosition;
					}
					bool flag8 = this.Controler.HasNextState();
					if (flag8)
					{
						this.OnStateEnd();
						this.Controler.NextState();
					}
					else
					{
						bool isNpcMarch = this.Controler.marchData.IsNpcMarch;
						if (isNpcMarch)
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
