/*
 * Draws a segmented progress bar of one to five steps, each SLIDER_STEP wide. The blue sprite
 * shows fractional progress and the green sprite shows whole completed steps. The background is
 * stretched to the step count. curProgress is a fraction from 0 to 1 of the whole bar, and maxStep
 * decides how many segments and dividers are shown.
 */
using UnityEngine;

public class AllianceTechSlotProgressBar : MonoBehaviour
{
	#region panel

	[System.Serializable]
	public class Panel
	{
		public const int SLIDER_STEP = 380;
		public const int MAX_SLIDER_COUNT = 5;
		public const int SLIDER_BACKGROUND_OFFSET = 12;

		public UISprite background;
		public UISprite greenSlider;
		public UISprite blueSlider;
		/// <summary>
		/// One divider sits between each pair of segments, so there is one fewer divider than the
		/// maximum segment count.
		/// </summary>
		public UISprite[] sliders = new UISprite[MAX_SLIDER_COUNT - 1];
	}

	#endregion panel

	private int _maxStep;
	private float _curProgress;
	private int _curStep;

	[SerializeField]
	private AllianceTechSlotProgressBar.Panel panel;

	public int maxStep
	{
		get
		{
			return _maxStep;
		}
		set
		{
			// _maxStep starts at 0, so the first assignment of any value always lays out the bar.
			if (value == _maxStep)
				return;

			if (value < 1)
				_maxStep = 1;
			else if (value > Panel.MAX_SLIDER_COUNT)
				_maxStep = Panel.MAX_SLIDER_COUNT;
			else
				_maxStep = value;

			// For example, with 3 steps the background width is 12*2 + 380*3 = 1164.
			panel.background.width = Panel.SLIDER_BACKGROUND_OFFSET * 2 + Panel.SLIDER_STEP * _maxStep;

			// The first maxStep-1 dividers are shown and the rest are hidden.
			for (int i = 0; i < _maxStep - 1; i++)
			{
				panel.sliders[i].gameObject.SetActive(true);
			}
			for (int i = _maxStep - 1; i < panel.sliders.Length; i++)
			{
				panel.sliders[i].gameObject.SetActive(false);
			}

			// The sprites are rebuilt for the new step count while the stored fraction is kept.
			ResetProgress();
		}
	}

	public float curProgress
	{
		get
		{
			return _curProgress;
		}
		set
		{
			if (_curProgress == value)
				return;

			_curProgress = value;
			// For example, progress 0.5 with 3 steps gives blue width 570 and curStep 1, so green
			// is 380.
			panel.blueSlider.width = (int)(_curProgress * maxStep * Panel.SLIDER_STEP);
			curStep = (int)(_curProgress * maxStep);
		}
	}

	public int curStep
	{
		get
		{
			return _curStep;
		}
		private set
		{
			_curStep = value;
			panel.greenSlider.width = _curStep * Panel.SLIDER_STEP;
		}
	}

	public void ResetProgress()
	{
		// This is the same sizing as the curProgress setter, but it runs even when the fraction is
		// unchanged.
		panel.blueSlider.width = (int)(_curProgress * maxStep * Panel.SLIDER_STEP);
		curStep = (int)(_curProgress * maxStep);
	}
}
