/*
 * Moves a UIProgressBar's value toward a target a little on every update tick, and the speed rises
 * each second for as long as the run continues. Play picks the direction and target, applies one
 * immediate step and subscribes to the Oscillator's update and second events. Each update adds
 * speed / MaxSize times the frame time to CurrentValue, and each second raises the speed step.
 * Reaching or passing the target clamps the bar, stops the run and unsubscribes, while Stop
 * unsubscribes at once. Slider and MaxSize must be set before Play.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// gradully progress value changing. speedup based on time and baseValue and speedIndex
/// </summary>
public class ProgressBarTweenProxy
{
	private float factor = 6f;
	//1:increase; -1:decrease
	private int direction = 1;
	private float elapseTime = 0f;
	/// <summary>
	/// Speed steps in counts per second before BaseValue is applied; the step rises by one per
	/// Oscillator second, so after four seconds the speed is 13.
	/// </summary>
	private List<int> speeds = new List<int>();
	//base factor to amplify
	public int BaseValue = 1;
	private bool isInit = false;
	private float _targetValue = 1f;
	public List<EventDelegate> onChange;
	private int speedIndex = 0;
	private bool isRuning = false;

	public ProgressBarTweenProxy()
	{
		speeds.Add(1);
		speeds.Add(3);
		speeds.Add(5);
		speeds.Add(9);
		speeds.Add(13);
		speeds.Add(19);
		speeds.Add(27);
		speeds.Add(37);
		speeds.Add(50);
		speeds.Add(70);
		speeds.Add(100);
		speeds.Add(140);
		speeds.Add(190);
	}
	public UIProgressBar Slider{ get; set; }
	public long MinSize{ get; set; }
	public long MaxSize{ get; set; }
	 
	public double CurrentValue{get; private set;}
	public float GetSpeed()
	{
		float speed = speeds[SpeedIndex] * BaseValue;
		return (float)(direction * speed);
	}
	private void AddEventHandler()
	{
		Oscillator.Instance.updateEvent += OnUpdateHandler;
		Oscillator.Instance.secondEvent += OnSecondHandler;
	}

	private void OnSecondHandler (int time)
	{
        speedIndex++;
	}

	/// <summary>
	/// Clamps the stored index to the last step, so after 12 or more seconds the speed stays at 190
	/// times BaseValue.
	/// </summary>
	private int SpeedIndex
    {
        get
        {
            if (speedIndex >= speeds.Count)
            {
                speedIndex = speeds.Count - 1;
            }
            return speedIndex;
        }
    }
	private void RemoveEventHandler()
	{
        speedIndex = 0;
        isInit = false;
		if (Oscillator.IsAvailable) {
			Oscillator.Instance.updateEvent -= OnUpdateHandler;
			Oscillator.Instance.secondEvent -= OnSecondHandler;
		}
	}
	private void OnUpdateHandler (double time)
	{
		if (!isRuning) 
		{
			return;
		}
		float speed = GetSpeed();
		// Example: BaseValue 1 and MaxSize 100 give 0.01 of the bar per second on the first step,
		// which is one count per second.
		double progress = speed / MaxSize;
		progress *= Time.deltaTime;
		CurrentValue += progress;
		float result = (float)CurrentValue;
		if (IsFinish(ref result))
		{
			isRuning = false;
			RemoveEventHandler();
		}
		Slider.value = result;
	}

	private bool IsFinish(ref float result)
	{
		bool isFinish = false;
		if (direction > 0)
        {
			if (result > _targetValue)
			{
				result = _targetValue;
				isFinish = true;
			}
		}
        else if (result < _targetValue)
		{
			result = _targetValue;
			isFinish = true;
		}
		return isFinish;
	}
	public void Stop()
	{
		RemoveEventHandler();
		iTween.Stop(Slider.foregroundWidget.gameObject);
	}
	public void Pause()
	{
		isRuning = false;
	}
	public void Play(int direction = 1, float targetValue = -1f)
	{
		if (targetValue == Slider.value)
		{
			return;
		}
		speedIndex = 0;
		this.direction = direction;
		isRuning = true;

		if (direction > 0)
		{
			_targetValue = 1;
		}
		else
		{
			// Decreasing stops at MinSize as a fraction of MaxSize, so MinSize 10 and MaxSize 50
			// give 0.2.
			_targetValue = (float)MinSize / MaxSize;
		}
		if (targetValue != -1f)
		{
			_targetValue = targetValue;
		}
		// Only the first Play after a finish or Stop applies the instant step and subscribes;
		// later calls only change the direction, target and speed of the running subscription.
		if (!isInit)
		{
			bool isFinish = false;
			if (MaxSize > 0)
			{
				float progress = (float)BaseValue / MaxSize;
				// One BaseValue step is applied at once so that a short press still moves the bar;
				// value 0.2 with MaxSize 50, increasing, gives 0.22.
				CurrentValue = Slider.value + direction * progress;
				float result = (float)CurrentValue;
				isFinish = IsFinish(ref result);
				Slider.value = result;
			}
			if (isFinish)
			{
				return;
			}
			AddEventHandler();
			isInit = true;
		}
	}
}
