/*
 * Shows an integer in a label. Setting value rewrites the text, and isShowed activates or
 * deactivates the container only when the flag actually changes.
 */
using UnityEngine;

public class ConnerNumber : MonoBehaviour
{
	public GameObject container;

	public UILabel number;

	private int _value;

	public bool isShowed
	{
		set
		{
			if (value != _isShowed)
			{
				container.SetActive(_isShowed = value);
			}
		}
		get
		{
			return _isShowed;
		}
	}

	public int value
	{
		set
		{
			_SetValue(value);
		}
		get
		{
			return _value;
		}
	}

	void _SetValue(int newValue)
	{
		this._value = newValue;
		this.number.text = _value.ToString();
	}

	private bool _isShowed = true;
}
