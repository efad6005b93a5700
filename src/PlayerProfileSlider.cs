/*
 * Pairs a slider with its label so both can be set in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class PlayerProfileSlider {
	public UISlider slider;
	public UILabel contextLable;
}
