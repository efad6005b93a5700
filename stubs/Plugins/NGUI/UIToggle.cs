// Replacement for the NGUI widget library: UIToggle, an on/off switch raising onChange when its
// value changes; toggles sharing a group number are exclusive (setting one on turns the others off).
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	/// <summary>Enabled toggles, for groups and GetActiveToggle.</summary>
	static readonly List<UIToggle> list = new List<UIToggle>();

	/// <summary>The toggle whose onChange is running.</summary>
	public static UIToggle current;

	/// <summary>Toggles with the same non-zero group are exclusive.</summary>
	public int group = 0;

	/// <summary>The value the toggle takes when it starts (and reports until then).</summary>
	public bool startsActive = false;

	/// <summary>Whether a click may switch off the active toggle of a group.</summary>
	public bool optionCanBeNone = false;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive;
	bool mStarted;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set { Set(value); }
	}

	/// <summary>The active toggle of the group, null when none is on.</summary>
	public static UIToggle GetActiveToggle(int group)
	{
		foreach (UIToggle t in list)
			if (t != null && t.group == group && t.value) return t;
		return null;
	}

	void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}

	/// <summary>Takes the startsActive value and reports it through onChange.</summary>
	void Start()
	{
		if (mStarted) return;
		mStarted = true;
		mIsActive = !startsActive;
		Set(startsActive);
	}

	/// <summary>A click switches the toggle, except that the active toggle of a group stays on.</summary>
	void OnClick()
	{
		if (!enabled) return;
		if (group != 0 && value && !optionCanBeNone) return;
		value = !value;
	}

	public void Set(bool state)
	{
		Set(state, true);
	}

	/// <summary>Sets the value; a change turns the group's other toggles off (when on) and runs onChange.</summary>
	public void Set(bool state, bool notify)
	{
		if (!mStarted)
		{
			// Set before Start: the toggle starts with this value instead.
			mIsActive = state;
			mStarted = true;
			if (state && group != 0) TurnOffOthers(notify);
			if (notify) Notify();
			return;
		}
		if (mIsActive == state) return;
		if (state && group != 0) TurnOffOthers(notify);
		mIsActive = state;
		if (notify) Notify();
	}

	void TurnOffOthers(bool notify)
	{
		foreach (UIToggle t in list.ToArray())
			if (t != this && t != null && t.group == group && t.value) t.Set(false, notify);
	}

	void Notify()
	{
		UIToggle prev = current;
		current = this;
		try
		{
			EventDelegate.Execute(onChange);
		}
		finally
		{
			current = prev;
		}
	}
}
