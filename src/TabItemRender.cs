/*
 * A tab button holding an id and a label; clicking it sets Select, which swaps the selected and
 * unselected objects and raises ClickedByTabIDEvent with the tab id.
 */
using System;
using UnityEngine;

public class TabItemRender : MonoBehaviour
{
	public GameObject selected;
	public GameObject unSelected;
	public UILabel selLable;
	public UILabel unSelLable;
	public Action<int> ClickedByTabIDEvent;
    
	private bool fromInnerClick;
	private bool select = false;
	private int tabId;
	public bool Select
	{
		get
		{
			return select;
		}
		private set
		{
			select = value;
            if (value)
            {
				EnableSelect(true);
				if (ClickedByTabIDEvent != null)
					ClickedByTabIDEvent(tabId);
            }
			else
			{
                EnableSelect(false);
			}
				
		}
	}

    /// <summary>
    /// Public, so a container can deselect other tabs: passing false changes the visuals and clears
    /// the flag without raising the event.
    /// </summary>
    public void EnableSelect(bool enable)
    {
        selected.SetActive(enable);
        unSelected.SetActive(!enable);
        if (!enable)
        {
            select = false;
        }
    }

	public void SetTabItem(int id,string locName)
    {
        this.tabId = id;
		SetName(locName);
		// Resets the tab to unselected without raising the event.
		Select = false;
    }

	public void SetName(string locName)
	{
		selLable.text = unSelLable.text = locName;
	}
    
	public void OnTabClickedById()
    {
        // The setter does not compare with the old value, so clicking an already-selected tab
        // raises the event again.
        Select = true;
    }
}
