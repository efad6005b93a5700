// Replacement for the NGUI widget library: UIEventTrigger, runs EventDelegate lists for the input
// messages its object receives (click, press, release, drag start).
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
	/// <summary>The trigger whose list is running.</summary>
	public static UIEventTrigger current;

	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onDragStart = new List<EventDelegate>();

	void Run(List<EventDelegate> list)
	{
		UIEventTrigger prev = current;
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = prev;
		}
	}

	void OnPress(bool pressed)
	{
		if (!enabled) return;
		Run(pressed ? onPress : onRelease);
	}

	void OnClick()
	{
		if (!enabled) return;
		Run(onClick);
	}

	void OnDragStart()
	{
		if (!enabled) return;
		Run(onDragStart);
	}
}
