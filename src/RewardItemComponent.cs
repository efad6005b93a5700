/*
 * Feeds icon list data to the child icon list and sizes the background to fit it.
 */
using System.Collections.Generic;
using UnityEngine;

public class RewardItemComponent : ComponentRenderBase
{
	public IconListComponent icons;
	public UISprite bg;

	public override void Init ()
	{
		base.Init ();
		IconListComponentData _data = data as IconListComponentData;
		icons.FeedData(_data);

		Bounds b = NGUIMath.CalculateRelativeWidgetBounds (icons.transform);
		// The background is 50 pixels taller than the icons' bounds, so icons 120 high give a
		// height of 170.
		bg.height = (int)b.size.y+50;
	}
}

public class RewardItemComponentData : IComponentData
{
	public List<ItemProperty> items;

	public class ItemProperty
	{
		public string icon;
		public string name;
		public long count;
	}
}
