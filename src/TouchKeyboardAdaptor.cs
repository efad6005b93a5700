/*
 * Polls the on-screen keyboard each update and acts only when its visibility changes. It then sets
 * this widget's bottom anchor offset from the keyboard height, or back to 0.
 */
using UnityEngine;
using UI;

public class TouchKeyboardAdaptor : UIWidget 
{
	
	private bool _keyboardState;
	
	protected override void Awake()
	{
		base.Awake();
		
		_keyboardState = false;
	}
	
	protected override void OnUpdate()
	{
		base.OnUpdate();
		
		bool currentState = TouchScreenKeyboard.visible;
		
		if (_keyboardState != currentState)
		{
			
			_keyboardState = currentState;
			
			if (currentState)
			{
				
				// resize with keyboard
				ResizeWithKeyboard();
			}
			else
			{
				
				Revert();
			}
		}
	}
	
	private void ResizeWithKeyboard()
	{
		
		Rect area = TouchScreenKeyboard.area;
		
		// resizing UI panel's bottom border to meet keyboard's height
		bottomAnchor.Set(0f, -area.height / UnityEngine.Screen.height * height);
	}
	
	private void Revert()
	{
		
		bottomAnchor.Set(0f, 0f);
	}
}
