// Replacement for the NGUI widget library: UIButton, runs its onClick list when clicked (the
// "OnClick" message the input sends), unless disabled; isEnabled follows its collider.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>The button whose onClick is running.</summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>Clickable: the component is enabled and its collider (if any) too. Setting it
	/// switches the collider (or the component when there is none) and shows the disabled colour.</summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			if (col != null && !col.enabled) return false;
			return true;
		}
		set
		{
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	protected virtual void OnEnable()
	{
		if (!mInitDone) OnInit();
		if (isEnabled) { if (mState == State.Disabled) SetState(State.Normal, true); }
		else SetState(State.Disabled, true);
	}

	/// <summary>Runs the onClick list with current set to this button.</summary>
	protected virtual void OnClick()
	{
		if (!isEnabled) return;
		UIButton prev = current;
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = prev;
		}
	}
}
