/*
 * Slider row that picks how many of one troop to send, from zero up to troopMaxCount. Setting
 * troopCount updates the label and, unless a button is held, moves the slider without
 * re-triggering its change handler. User drags come back through OnSliderValueChanged, which
 * rounds to a whole count and raises onValueChange with the troop id. Holding increase or decrease
 * runs a tween on the slider, capped at targetCount when increasing. troopMaxCount must be set
 * before troopCount, since the slider value divides by it.
 */
using UnityEngine;
using System;

public class TroopSlider : MonoBehaviour {

	const string TEXTURE_PATH_PRE = "Texture/Unit/portrait_unit_";

	public UISlider SLD_troopSlider;
	public UILabel LB_troopTier;
	public UILabel LB_troopName;
	public UILabel LB_troopCurrentCount;
	public UIButton BT_increase;
	public UIButton BT_decrease;

	public UITexture TT_troopIcon;

	public event Action<string, long> onValueChange;

	private EventDelegate onChangeEvent;

	private Unit_StatisticsInfo _troopInfo;
	private long _troopCount;
	private long _troopMaxCount;
	private long _targetCount;
	private bool _isEnable;

	private bool autoFix = true;

	/// <summary>
	/// The delegate is created once so it can be removed and re-added around slider changes made in
	/// code.
	/// </summary>
	public void Awake() {
		onChangeEvent = new EventDelegate(this, "OnSliderValueChanged");
	}

	void OnButtonPhaseChange() {
		if (onValueChange != null) {
			onValueChange(troopInfo.ID, troopCount);
		}
	}

	public Unit_StatisticsInfo troopInfo {
		get { return _troopInfo; }
		set {
			_troopInfo = value;
			if (_troopInfo != null) {
				BuilderFactory.Instance.HandyBuild(TT_troopIcon, troopInfo.Troop_ICON);

				LB_troopTier.text = Utils.GetRomaNumeralsBelowTen(_troopInfo.Troop_Tier);
				LB_troopName.text = string.Format("{0} / {1}", 
				                                  I2.Loc.ScriptLocalization.Get(_troopInfo.Troop_Name_LOC_ID), 
				                                  I2.Loc.ScriptLocalization.Get(
					string.Format("{0}_name", troopInfo.Type)));
			} else {
				TT_troopIcon.mainTexture = null;
			}
		}
	}

	public long troopCount {
		get { return _troopCount; }
		set { 
			_troopCount = value;
			if (_troopCount < 0) {
				_troopCount = 0;
			}
			LB_troopCurrentCount.text = _troopCount.ToString();

			// onChange is cleared while the value is set, so the slider does not call back into
			// this setter. For example, 30 of 120 sets the slider to 0.25.
			if (autoFix) {
				SLD_troopSlider.onChange.Clear();
				SLD_troopSlider.value = _troopCount / (float)_troopMaxCount;
				SLD_troopSlider.onChange.Add(onChangeEvent);
			}
		}
	}

	public long troopMaxCount {
		get { return _troopMaxCount; }
		set { 
			_troopMaxCount = value;
		}
	}

	public long targetCount {
		get { return _targetCount; }
		set {
			// Values above the maximum are cut down to it; the increase tween stops at this count.
			_targetCount = value > _troopMaxCount ? _troopMaxCount : value;
		}
	}

	public bool isEnable {
		get { return _isEnable; }
		set { 
			SLD_troopSlider.enabled = value;
			_isEnable = value;
		}
	}

	public bool isFull {
		get { return _troopCount == _troopMaxCount; }
	}

	private ProgressBarTweenProxy proxy = new ProgressBarTweenProxy();

	/// <summary>
	/// autoFix is off while the button is held, so counts derived from the tweened slider do not
	/// push a value back into it.
	/// </summary>
	public void OnIncreaseButtonDown() {
		autoFix = false;
		proxy.MaxSize = troopMaxCount;
		proxy.Slider = SLD_troopSlider;
		proxy.Play(1, targetCount / (float)troopMaxCount);
	}

	public void OnIncreaseButtonUp() {
		proxy.Stop();
		autoFix = true;
	}

	public void OnDecreaseButtonDown() {
		autoFix = false;
		proxy.MaxSize = troopMaxCount;
		proxy.Slider = SLD_troopSlider;

		proxy.Play(-1);
	}

	public void OnDecreaseButtonUp() {
		autoFix = true;
		proxy.Stop();
	}

	public void OnSliderValueChanged(float value) {
		// For example, a max of 7 with the slider at 0.4 gives 2.8, which rounds to 3.
		troopCount = Mathf.RoundToInt(troopMaxCount * SLD_troopSlider.value);
		if (onValueChange != null) {
			onValueChange(troopInfo.ID, troopCount);
		}
	}

	/// <summary>
	/// Button states are refreshed every frame from the current count.
	/// </summary>
	public void Update() {
		BT_increase.isEnabled = troopCount < _troopMaxCount; 
		BT_decrease.isEnabled = troopCount > 0;
	}

	/// <summary>
	/// Zero and Max put the slider and the count at the two ends of the range.
	/// </summary>
	public void Zero() {
		SLD_troopSlider.value = 0f;
		troopCount = 0;
	}

	public void Max() {
		SLD_troopSlider.value = 1f;
		troopCount = troopMaxCount;
	}
}
