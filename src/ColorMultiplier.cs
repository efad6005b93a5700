/*
 * Scales the colour of a UISprite or UILabel on the same GameObject. Start checks once per frame
 * until one of them is found and saves its colour. MultiplyColor waits for that lookup, then sets
 * the colour to the saved colour times the factor; for example, 0.5 halves every channel, alpha
 * included.
 */
using UnityEngine;
using System.Collections;

public class ColorMultiplier : MonoBehaviour 
{
	public float			currentValue = 1.0f;
	Color 					_originalColor;
	UISprite				_sprite;
	UILabel					_label;
	
	// Use this for initialization
	IEnumerator Start () 
	{
		while (true)
		{
			_sprite = gameObject.GetComponent<UISprite>();
			_label = gameObject.GetComponent<UILabel>();
			
			if (_sprite != null || _label != null)
				break;
			
			yield return null;
		}
		
		// get the original colour
		if (_sprite != null)
			_originalColor = _sprite.color;
		
		// When both components exist, the label's colour overwrites the sprite's, so both are
		// tinted from the label's colour.
		if (_label != null)
			_originalColor = _label.color;
	}

	public void MultiplyColor(float value)
	{
		StartCoroutine(_MultiplyColor(value));
	}
	
	IEnumerator _MultiplyColor(float value)
	{
		while (true)
		{
			if (_sprite != null) break;
			if (_label != null) break;
			yield return null;
		}
		
		currentValue = value;
		
		if (_sprite != null)
			_sprite.color = _originalColor * (value);
		
		if (_label != null)
			_label.color = _originalColor * (value);
	}
}
