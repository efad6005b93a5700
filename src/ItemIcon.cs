/*
 * Sets up an Icon for a static item. SetItemData routes click, press and release from a child
 * collider's UIEventTrigger into the Icon handlers, turns on auto tips, and feeds IconData with
 * the item's image path and id. Style chooses between the item name in the first label and a
 * count, prefixed with "X" for XCount.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class ItemIcon : Icon
{

	public enum Style
	{
		Name,Count,XCount
	}

	private Style style = Style.Name;

	private UIEventTrigger trigger;

	/// <summary>
	/// UI初始化调用。注意，这个调用有可能是静态调用。
	/// </summary>
	public void SetItemData(ItemStaticInfo info,[Optional,DefaultParameterValueAttribute(1)]int count, [Optional,DefaultParameterValueAttribute(Style.Count)]Style style)
	{
		this.style = style;
		var collider = GetComponentInChildren<Collider>();
		if(collider!= null){
			trigger = collider.GetComponent<UIEventTrigger>();
			if(trigger == null)
				trigger = collider.gameObject.AddComponent<UIEventTrigger>();

			// The tip anchor becomes the collider's object.
			mBorder = trigger.transform;
			trigger.onClick.Add(new EventDelegate(OnClickHandler));
			trigger.onPress.Add(new EventDelegate(OnPressHandler));
			trigger.onRelease.Add(new EventDelegate(OnReleaseHandler));
			StartAutoTip();
		}
		else
		{
			// Without a collider no data is fed, and the icon keeps what it had.
			Debug.LogError("No collider attached to ItemIcon");
			return;
		}

		// With no configured labels, the first child UILabel becomes the only label.
		if(labels != null && labels.Length > 0)
		{
		}
		else
		{
			var label = GetComponentInChildren<UILabel>();
			labels = new [] { label};
		}
		var datas = new IconData();
		datas.image = info.ImagePath;

		if(style == Style.Name)
		{
			datas.Data = info.internalId.ToString();
		}
		else
		{
			if(style == Style.Count || style == Style.XCount)
			{
				datas.Data = info.internalId.ToString();
				
				// A count of 5 gives "5" for Count and "X5" for XCount; auto name fill is stopped
				// so the count stays in labels[0].
				string s = count.ToString();
				if(style == Style.XCount)
					s = "X" + s;
				datas.contents = new []{s};
				StopAutoFillName();
			}
		}
		
		FeedData(datas);
	}

	public override void Dispose ()
	{
		if(trigger != null)
		{
			// Clears every listener on these trigger lists, not only the ones SetItemData added.
			trigger.onClick.Clear();
			trigger.onPress.Clear();
			trigger.onRelease.Clear();
		}
		base.Dispose ();
	}
	
}
