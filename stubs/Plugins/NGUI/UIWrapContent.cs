// Replacement for the NGUI widget library: UIWrapContent, recycles a few child items along a scroll
// view: items are laid out itemSize apart, and an item that scrolls out of one end moves to the
// other, with onInitializeItem called to fill it for its new place (realIndex: its position
// divided by itemSize, so vertical lists count 0, -1, -2, ... downward).
using System.Collections.Generic;
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
	public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

	/// <summary>Distance between two items.</summary>
	public int itemSize = 100;

	/// <summary>Deactivates items outside the panel's area.</summary>
	public bool cullContent = true;

	/// <summary>Range of real indices items may take; equal values mean no limit.</summary>
	public int minIndex = 0;
	public int maxIndex = 0;

	public OnInitializeItem onInitializeItem;

	protected Transform mTrans;
	protected UIPanel mPanel;
	protected UIScrollView mScroll;
	protected bool mHorizontal = false;
	protected bool mFirstTime = true;
	protected List<Transform> mChildren = new List<Transform>();

	Vector2 mLastClipOffset;

	/// <summary>While set, WrapContent fills every item, not only those that move.</summary>
	public void SetFirstTime(bool firstTime)
	{
		mFirstTime = firstTime;
	}

	protected virtual void Start()
	{
		SortBasedOnScrollMovement();
		WrapContent();
		mFirstTime = false;
		if (mPanel != null) mLastClipOffset = mPanel.clipOffset;
	}

	/// <summary>Wraps the items again whenever the scroll view has moved the panel.</summary>
	protected virtual void Update()
	{
		if (mPanel == null || mScroll == null) return;
		if (mPanel.clipOffset != mLastClipOffset)
		{
			mLastClipOffset = mPanel.clipOffset;
			WrapContent();
		}
	}

	/// <summary>Finds the panel and scroll view above; false when there is no scroll view.</summary>
	protected bool CacheScrollView()
	{
		mTrans = transform;
		mPanel = UIPanel.Find(mTrans);
		mScroll = mPanel != null ? mPanel.GetComponent<UIScrollView>() : null;
		if (mScroll == null) return false;
		if (mScroll.movement == UIScrollView.Movement.Horizontal) mHorizontal = true;
		else if (mScroll.movement == UIScrollView.Movement.Vertical) mHorizontal = false;
		else return false;
		return true;
	}

	/// <summary>Takes the children in the order of their place along the scroll direction and lays them out from the start.</summary>
	public virtual void SortBasedOnScrollMovement()
	{
		if (!CacheScrollView()) return;
		mChildren.Clear();
		for (int i = 0; i < mTrans.childCount; ++i)
		{
			mChildren.Add(mTrans.GetChild(i));
		}
		if (mHorizontal) mChildren.Sort(UIGrid.SortHorizontal);
		else mChildren.Sort(UIGrid.SortVertical);
		ResetChildPositions();
	}

	/// <summary>Puts item i at i * itemSize (rightward or downward) and fills it.</summary>
	protected virtual void ResetChildPositions()
	{
		for (int i = 0; i < mChildren.Count; ++i)
		{
			Transform t = mChildren[i];
			t.localPosition = mHorizontal ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
			UpdateItem(t, i);
		}
	}

	/// <summary>Moves the items that left the area around the panel's centre to the other end
	/// (within minIndex..maxIndex) and fills them; with cullContent, hides items out of view.</summary>
	public virtual void WrapContent()
	{
		if (mScroll == null || mPanel == null || mTrans == null) return;
		float extents = itemSize * mChildren.Count * 0.5f;
		Vector3[] corners = mPanel.worldCorners;
		for (int i = 0; i < 4; ++i) corners[i] = mTrans.InverseTransformPoint(corners[i]);
		Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);
		bool allWithinRange = true;
		float ext2 = extents * 2f;

		for (int i = 0; i < mChildren.Count; ++i)
		{
			Transform t = mChildren[i];
			if (t == null) continue;
			float distance = mHorizontal ? t.localPosition.x - center.x : t.localPosition.y - center.y;
			float shift = 0f;
			if (distance < -extents) shift = ext2;
			else if (distance > extents) shift = -ext2;

			if (shift != 0f)
			{
				Vector3 pos = t.localPosition;
				if (mHorizontal) pos.x += shift;
				else pos.y += shift;
				int realIndex = Mathf.RoundToInt((mHorizontal ? pos.x : pos.y) / itemSize);
				if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <= maxIndex))
				{
					t.localPosition = pos;
					distance += shift;
					UpdateItem(t, i);
				}
				else allWithinRange = false;
			}
			else if (mFirstTime) UpdateItem(t, i);

			if (cullContent)
			{
				float min = (mHorizontal ? corners[0].x : corners[0].y) - itemSize;
				float max = (mHorizontal ? corners[2].x : corners[2].y) + itemSize;
				float p = (mHorizontal ? t.localPosition.x : t.localPosition.y);
				if (!UICamera.IsPressed(t.gameObject))
					NGUITools.SetActive(t.gameObject, p > min && p < max, false);
			}
		}
		mScroll.restrictWithinPanel = !allWithinRange;
		mScroll.InvalidateBounds();
	}

	/// <summary>Calls onInitializeItem for the item with its slot and its real index.</summary>
	protected virtual void UpdateItem(Transform item, int index)
	{
		if (onInitializeItem == null) return;
		int realIndex = mHorizontal
			? Mathf.RoundToInt(item.localPosition.x / itemSize)
			: Mathf.RoundToInt(item.localPosition.y / itemSize);
		onInitializeItem(item.gameObject, index, realIndex);
	}
}
