/*
 * Tab bar whose buttons come in pairs: the even index is a tab's normal look and the odd index its
 * selected look. A click finds the button's array index and halves it to get the tab. If a lock
 * handler is registered for that button index, the handler runs instead. Setting SelectedIndex to
 * a new value redraws the pairs and fires OnSelectedHandler.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIButtonBar : MonoBehaviour
{
	public System.Action<int>	OnSelectedHandler;
    public GameObject[] buttons;
	private int _selectedIndex = -1;
	private Dictionary<int, System.Action> lockHandlers = new Dictionary<int, System.Action>();

	public int SelectedIndex
	{
		get { return _selectedIndex; }
		set 
		{
			if (_selectedIndex != value)
			{
				_selectedIndex = value;
				ResetButton();

				if(OnSelectedHandler != null)
					OnSelectedHandler(_selectedIndex);
			}
		}
	}

	public void AddLock(int index, System.Action handler)
	{
		// The first handler registered for an index is kept and later ones are ignored.
		if(!lockHandlers.ContainsKey(index))
			lockHandlers.Add(index, handler);
	}

	public void Clear()
	{
		lockHandlers.Clear();
	}

	public void OnClickHandler(GameObject go)
	{
		int index = -1;
		for( int i = 0; i < buttons.Length; ++i)
		{
			if(buttons[i] == go)
			{
				index = i;
				break;
			}
		}

		// Locks are keyed by raw button index, not tab index. An object not in the array gives -1.
		if (lockHandlers.ContainsKey(index))
		{
			lockHandlers[index]();
			return;
		}

		// For example, button 5 is the selected look of tab 2.
		index /= 2;
		SelectedIndex = index;
	}

    void ResetButton()
    {
		for(int i = 1; i < buttons.Length; i+=2)
		{
			NGUITools.SetActive(buttons[i], false);
            NGUITools.SetActive(buttons[i - 1], true);
		}

		// An index of -1 leaves every tab in its normal look.
		if(SelectedIndex > -1 && buttons.Length > SelectedIndex*2)
		{
			int selectedButtonIndex = SelectedIndex*2;
			NGUITools.SetActive(buttons[selectedButtonIndex], false);
            NGUITools.SetActive(buttons[selectedButtonIndex + 1], true);
		}
    }

    void Start () 
	{
    }

    void Update () 
	{
	}
}
