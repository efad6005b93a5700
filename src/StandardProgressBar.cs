/*
 * Keeps a count between 0 and a maximum in step across a slider, a text input and plus/minus
 * buttons. CurrentCount is where the count changes: it clamps, writes the bar and the input, and
 * raises onValueChanged. mChangeSource records which control started a change, so the setter does
 * not write back into that control. Holding the increase or decrease button lets a
 * ProgressBarTweenProxy move the bar itself.
 */
using UnityEngine;
using System;
/**
 * usage:
 * UIButton plusBtn;
 * UIButton minusBtn;
 * UISlider bar;
 * UIInput input;
 * attach them to prefab, then this script is finished.
 * init currentCount and maxCount by invoke instance's Init method
 * delegate the onValueChanged event to process itself event.
 * **/
public class StandardProgressBar : MonoBehaviour
{
	public UIButton plusBtn;
	public UIButton minusBtn;
	public UISlider bar;
	public UIInput input;
	public System.Action<long> onValueChanged;

	private ChangeSource mChangeSource;
	protected long maxCount = 0;
	/// <summary>
	/// Starts at -1 so that the first Init with a count of 0 or more passes the change check and
	/// refreshes both controls.
	/// </summary>
	protected long currentCount = -1;
	protected bool autoFix = true;
	protected ProgressBarTweenProxy proxy = new ProgressBarTweenProxy();

	enum ChangeSource
	{
		None,
		Slide,
		Input,
	}

	public long CurrentCount
	{
		get
		{
			return currentCount;
		}
		set
		{
			if (currentCount != value)
			{
				// A typed value above the maximum is written back to the input at once; otherwise
				// the input would keep showing the too-large value.
				if (value > maxCount)
				{
					value = maxCount;
					if (mChangeSource == ChangeSource.Input)
					{
						UpdateInputUI(value);
					}
				}
				if (value < 0)
				{
					value = 0;
				}
				currentCount = value;
				// Skipping the control that started the change avoids writing a value back into
				// the control being dragged or typed in.
				if (mChangeSource != ChangeSource.Slide)
				{
					UpdateBarUI(CurrentCount);
				}
				if (mChangeSource != ChangeSource.Input)
				{
					UpdateInputUI(CurrentCount);
				}
				if (onValueChanged != null)
				{
					onValueChanged(currentCount);
				}
			}
		}
	}



	public virtual void Init(long initcount, long maxcount)
	{
		maxCount = maxcount;
		// A maximum of 0 disables the controls and is replaced by 1, so later divisions by
		// maxCount stay valid.
		if (maxCount == 0)
		{
			Enabled(false);
			maxCount = 1;
		}
		else
		{
			Enabled(true);
		}
		CurrentCount = initcount;
	}

	public void Enabled(bool sts)
	{
		plusBtn.isEnabled = sts;
		minusBtn.isEnabled = sts;
		bar.enabled = sts;
		input.enabled = sts;
		bar.GetComponent<BoxCollider>().enabled = sts;
		if (bar.thumb.GetComponent<BoxCollider>())
		{
			bar.thumb.GetComponent<BoxCollider>().enabled = sts;
		}
	}

	protected virtual void UpdateBarUI(long count)
	{

		if (maxCount == 0)
		{
			bar.value = 1;
		}
		else
		{
			bar.value = count * 1f / maxCount;
		}
	}

	protected void UpdateInputUI(long count)
	{
		input.value = count.ToString();
	}


	public void OnPlusBtnPressed()
	{

	}

	public void OnMinusBtnPressed()
	{
	}

	public void OnIncreaseButtonDown()
	{
		// While the proxy moves the bar, autoFix is off, so OnBarChange does not snap the bar to
		// whole counts.
		autoFix = false;
		proxy.MaxSize = maxCount;
		proxy.Slider = bar;
		proxy.Play(1);
	}
	
	public void OnIncreaseButtonUp()
	{
		autoFix = true;
		proxy.Stop();
	}
	
	public void OnDecreaseButtonDown()
	{
		autoFix = false;
		proxy.MaxSize = maxCount;
		proxy.Slider = bar;
		proxy.Play(-1);
	}
	
	public void OnDecreaseButtonUp()
	{
		autoFix = true;
		proxy.Stop();
	}

	public void OnBarChange()
	{
		if (mChangeSource == ChangeSource.None)
		{
			mChangeSource = ChangeSource.Slide;
		}
		// Example: maxCount 10 and a bar at 0.37 give a count of 3, and with autoFix on the bar
		// snaps to 0.3.
		CurrentCount = Mathf.FloorToInt(bar.value * maxCount);
		if (autoFix)
		{
			UpdateBarUI(CurrentCount);
		}
		if (mChangeSource == ChangeSource.Slide)
		{
			mChangeSource = ChangeSource.None;
		}
	}

	public void OnInputChange()
	{
		int parseValue;
		bool isParse = int.TryParse(input.value, out parseValue);
		if (mChangeSource == ChangeSource.None)
		{
			mChangeSource = ChangeSource.Input;
		}
		CurrentCount = parseValue;
		if (mChangeSource == ChangeSource.Input)
		{
			mChangeSource = ChangeSource.None;
		}
		// Text that does not parse counts as 0 and is then replaced with the current count.
		if (!isParse)
		{
			input.value = CurrentCount.ToString();
		}
	}

}
