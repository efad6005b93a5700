// Replacement for the NGUI widget library: UIProgressBar, a value from 0 to 1 (optionally in
// numberOfSteps steps) shown by a foreground widget over a background, raising onChange when it
// changes; the thumb, when set, is placed at the value along the bar.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public delegate void OnDragFinished();

	public enum FillDirection
	{
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
	}

	/// <summary>The bar whose onChange is running.</summary>
	public static UIProgressBar current;

	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;
	public Transform thumb;
	public FillDirection fillDirection = FillDirection.LeftToRight;

	/// <summary>Number of values the bar can take (0 or 1: any value).</summary>
	public int numberOfSteps = 0;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>Raised when the user stops dragging the bar (sliders).</summary>
	public OnDragFinished onDragFinished;

	[SerializeField] protected float mValue = 1f;

	/// <summary>The value, snapped to the steps when numberOfSteps is over 1.</summary>
	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set { Set(value, true); }
	}

	/// <summary>Alpha of the bar's widgets.</summary>
	public float alpha
	{
		get
		{
			if (foregroundWidget != null) return foregroundWidget.alpha;
			if (backgroundWidget != null) return backgroundWidget.alpha;
			return 1f;
		}
		set
		{
			if (foregroundWidget != null) foregroundWidget.alpha = value;
			if (backgroundWidget != null) backgroundWidget.alpha = value;
			if (thumb != null)
			{
				UIWidget w = thumb.GetComponent<UIWidget>();
				if (w != null) w.alpha = value;
			}
		}
	}

	protected void Set(float val, bool notify)
	{
		val = Mathf.Clamp01(val);
		if (mValue == val) return;
		float before = value;
		mValue = val;
		UpdateThumb();
		if (notify && before != value) Notify();
	}

	protected void Notify()
	{
		UIProgressBar prev = current;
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

	bool isHorizontal
	{
		get { return fillDirection == FillDirection.LeftToRight || fillDirection == FillDirection.RightToLeft; }
	}

	bool isInverted
	{
		get { return fillDirection == FillDirection.RightToLeft || fillDirection == FillDirection.TopToBottom; }
	}

	/// <summary>The widget that spans the whole bar.</summary>
	protected UIWidget barWidget
	{
		get { return backgroundWidget != null ? backgroundWidget : foregroundWidget; }
	}

	/// <summary>Length of the bar along its direction, in the bar widget's units.</summary>
	protected float barLength
	{
		get
		{
			UIWidget w = barWidget;
			if (w == null) return 0f;
			return isHorizontal ? w.width : w.height;
		}
	}

	/// <summary>Moves the thumb to the value's place along the bar.</summary>
	protected void UpdateThumb()
	{
		UIWidget w = barWidget;
		if (thumb == null || w == null) return;
		Vector3[] c = w.worldCorners;
		float f = isInverted ? 1f - value : value;
		Vector3 pos = isHorizontal
			? Vector3.Lerp(Vector3.Lerp(c[0], c[1], 0.5f), Vector3.Lerp(c[2], c[3], 0.5f), f)
			: Vector3.Lerp(Vector3.Lerp(c[0], c[3], 0.5f), Vector3.Lerp(c[1], c[2], 0.5f), f);
		thumb.position = pos;
	}

	protected virtual void Start()
	{
		UpdateThumb();
	}
}
