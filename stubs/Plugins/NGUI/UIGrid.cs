// Replacement for the NGUI widget library: UIGrid, lays its children out in fixed-size cells, row
// by row (Horizontal) or column by column (Vertical), maxPerLine to a line, in the chosen order.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;

	/// <summary>Cells on a line before the next line starts (0: one line).</summary>
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>Leaves inactive children out of the layout.</summary>
	public bool hideInactive = true;

	/// <summary>Lays the children out at the next Update.</summary>
	public bool repositionNow = false;

	public OnReposition onReposition;

	/// <summary>Order of the children when sorting is Custom.</summary>
	public Comparison<Transform> onCustomSort;

	/// <summary>The children taking part in the layout, in layout order.</summary>
	public List<Transform> GetChildList()
	{
		Transform t = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (!hideInactive || (child != null && child.gameObject.activeSelf)) list.Add(child);
		}
		Sort(list);
		return list;
	}

	/// <summary>Sorts with the comparison, keeping the child order among equal items.</summary>
	internal static void Stable(List<Transform> list, Comparison<Transform> cmp)
	{
		Dictionary<Transform, int> order = new Dictionary<Transform, int>();
		for (int i = 0; i < list.Count; ++i) order[list[i]] = i;
		list.Sort((a, b) =>
		{
			int r = cmp(a, b);
			return r != 0 ? r : order[a].CompareTo(order[b]);
		});
	}

	public static int SortByName(Transform a, Transform b) { return string.CompareOrdinal(a.name, b.name); }

	public static int SortHorizontal(Transform a, Transform b) { return a.localPosition.x.CompareTo(b.localPosition.x); }

	public static int SortVertical(Transform a, Transform b) { return b.localPosition.y.CompareTo(a.localPosition.y); }

	/// <summary>Puts the children in the order of sorting (child order for None, onCustomSort for Custom).</summary>
	protected virtual void Sort(List<Transform> list)
	{
		if (sorting == Sorting.Alphabetic) Stable(list, SortByName);
		else if (sorting == Sorting.Horizontal) Stable(list, SortHorizontal);
		else if (sorting == Sorting.Vertical) Stable(list, SortVertical);
		else if (sorting == Sorting.Custom && onCustomSort != null) Stable(list, onCustomSort);
	}

	/// <summary>Places the children in their cells now and raises onReposition.</summary>
	public virtual void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int x = 0;
		int y = 0;
		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			Vector3 pos = t.localPosition;
			float depth = pos.z;
			pos = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * x, -cellHeight * y, depth)
				: new Vector3(cellWidth * y, -cellHeight * x, depth);
			t.localPosition = pos;
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
		if (onReposition != null) onReposition();
	}

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if (repositionNow) Reposition();
	}
}
