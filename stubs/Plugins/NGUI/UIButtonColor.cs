// Replacement for the NGUI widget library: UIButtonColor, tints a target widget with the colour of
// the button's state (normal, hover, pressed, disabled) as the pointer hovers and presses it.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	/// <summary>Object whose widget takes the state colours (this object when unset).</summary>
	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;

	protected Color mDefaultColor;
	protected bool mInitDone;
	protected State mState = State.Normal;
	protected UIWidget mWidget;

	/// <summary>Colour of the normal state (the target widget's colour at start).</summary>
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
		}
	}

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void OnInit()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		if (mWidget != null) mDefaultColor = mWidget.color;
		else mDefaultColor = Color.white;
	}

	protected virtual void Awake()
	{
		if (!mInitDone) OnInit();
	}

	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone) OnInit();
		mState = state;
		UpdateColor(instant);
	}

	/// <summary>Puts the target widget in the colour of the current state.</summary>
	public void UpdateColor(bool instant)
	{
		if (!mInitDone) OnInit();
		if (tweenTarget == null) return;
		UIWidget w = tweenTarget.GetComponent<UIWidget>();
		if (w == null) return;
		if (w != mWidget)
		{
			mWidget = w;
		}
		w.color = GetStateColor(mState);
	}

	protected Color GetStateColor(State s)
	{
		switch (s)
		{
			case State.Hover: return hover;
			case State.Pressed: return pressed;
			case State.Disabled: return disabledColor;
			default: return mDefaultColor;
		}
	}

	/// <summary>Pointer pressed on (true) or released from (false) the object.</summary>
	protected virtual void OnPress(bool isPressed)
	{
		if (!isEnabled) return;
		SetState(isPressed ? State.Pressed : State.Normal, false);
	}

	/// <summary>Pointer entered (true) or left (false) the object.</summary>
	protected virtual void OnHover(bool isOver)
	{
		if (!isEnabled || mState == State.Pressed) return;
		SetState(isOver ? State.Hover : State.Normal, false);
	}
}
