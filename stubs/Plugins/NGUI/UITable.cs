// Replacement for the NGUI widget library: UITable, lays its children out in rows and columns
// sized by the children's widget bounds, columns to a row (0: one row), top to bottom.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	/// <summary>Cells in a row before the next row starts (0: one row).</summary>
	public int columns = 0;
	public Sorting sorting = Sorting.None;

	/// <summary>Space kept around each cell.</summary>
	public Vector2 padding = Vector2.zero;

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

	/// <summary>Puts the children in the order of sorting (child order for None, onCustomSort for Custom).</summary>
	protected virtual void Sort(List<Transform> list)
	{
		if (sorting == Sorting.Alphabetic) UIGrid.Stable(list, UIGrid.SortByName);
		else if (sorting == Sorting.Horizontal) UIGrid.Stable(list, UIGrid.SortHorizontal);
		else if (sorting == Sorting.Vertical) UIGrid.Stable(list, UIGrid.SortVertical);
		else if (sorting == Sorting.Custom && onCustomSort != null) UIGrid.Stable(list, onCustomSort);
	}

	/// <summary>Places the children now and raises onReposition.</summary>
	public virtual void Reposition()
	{
		repositionNow = false;
		List<Transform> list = GetChildList();
		int count = list.Count;
		if (count > 0)
		{
			int cols = columns > 0 ? columns : count;
			int rows = (count + cols - 1) / cols;
			Bounds[] bounds = new Bounds[count];
			float[] colWidth = new float[cols];
			float[] rowHeight = new float[rows];
			for (int i = 0; i < count; ++i)
			{
				bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(list[i], !hideInactive);
				Vector3 scale = list[i].localScale;
				bounds[i] = new Bounds(Vector3.Scale(bounds[i].center, scale), Vector3.Scale(bounds[i].size, scale));
				colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
				rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
			}
			float y = 0f;
			for (int r = 0; r < rows; ++r)
			{
				float x = 0f;
				for (int c = 0; c < cols; ++c)
				{
					int i = r * cols + c;
					if (i >= count) break;
					Transform t = list[i];
					Bounds b = bounds[i];
					Vector3 pos = t.localPosition;
					pos.x = x + padding.x - b.min.x;
					pos.y = -(y + padding.y) - b.max.y;
					t.localPosition = pos;
					x += colWidth[c] + padding.x * 2f;
				}
				y += rowHeight[r] + padding.y * 2f;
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
