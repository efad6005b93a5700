/*
 * Extends NGUI's UIWrapContent to recycle child cells in a grid with a fixed cell size, using
 * rowNum rows when horizontal and rowNum columns when vertical. ResetChildPositions lays the
 * children out by their order. UpdateItem works out each cell's data index from its position and
 * passes it to onInitializeItem. WrapContent runs as the view scrolls and moves any cell that
 * drifts more than half the content span from the panel centre over to the other side, then
 * reinitialises it. _lastUpdateRealIndex and _lastScrollViewPos, which UpdateItem sets and
 * WrapContent reads, stop the wrapping once the last index has been shown.
 */
using UnityEngine;

/// <summary>
/// 附加到需要循环的游戏对象上，在滚动的时候，不断根据情况调整位置等。
/// 让里面无论多少内容，都能够无限滚动
/// </summary>
public class UIWrapContentEx : UIWrapContent
{
	/// <summary>
	/// Positions divide by rowNum, so it must not be zero.
	/// </summary>
	public int rowNum = 1;
	public int itemWidth = 100;
	public int itemHeight = 100;
	//this records the last update real index.
	int _lastUpdateRealIndex = 0;
	Vector3 _lastScrollViewPos = Vector3.zero;

	override protected void ResetChildPositions ()
	{
		for (int i = 0, imax = mChildren.Count; i < imax; ++i)
		{
			Transform t = mChildren[i];
			// For example, when vertical with rowNum 3 and cells of 100, child 4 goes to (100,
			// -100).
			t.localPosition = mHorizontal ? new Vector3((i / rowNum) * itemWidth, -(i % rowNum) * itemHeight, 0f) : new Vector3((i % rowNum) * itemWidth, -(i / rowNum) * itemHeight, 0f);
			UpdateItem(t, i);
		}
	}

	override protected void UpdateItem (Transform item, int index)
	{
		if (onInitializeItem != null)
		{
			// Row and column are rounded from the position. For example, when vertical with rowNum
			// 3, position (200, -100) gives row 1, column 2 and realIndex 5.
			int row = Mathf.Abs(Mathf.RoundToInt(item.localPosition.y / itemHeight));
			int column = Mathf.Abs(Mathf.RoundToInt(item.localPosition.x / itemWidth));
			int realIndex = 0;
			if(mHorizontal)
			{
				realIndex = rowNum * column + row;
			}
			else
			{
				realIndex = rowNum * row + column;
			}
			_lastUpdateRealIndex = realIndex;
			_lastScrollViewPos = mScroll.transform.localPosition;
			onInitializeItem(item.gameObject, index, realIndex);
		}
	}

	public override void SortBasedOnScrollMovement()
	{
		if(CacheScrollView())
		{
			// Only active children are collected, so hidden cells take no slot.
			// RePositionsWithUnActive includes them.
			mChildren.Clear();
			for (int i = 0; i < mTrans.childCount; ++i)
			{
				Transform t = mTrans.GetChild(i);

				if(t.gameObject.activeInHierarchy == false)
					continue;

				mChildren.Add(t);
			}
			ResetChildPositions();
		}
	}

	public void RePositionsWithUnActive()
	{
		if(CacheScrollView())
		{
			mChildren.Clear();
			for (int i = 0; i < mTrans.childCount; ++i)
			{
				Transform t = mTrans.GetChild(i);
				mChildren.Add(t);
			}
			ResetChildPositions();
		}
	}

	public override void WrapContent ()
	{
		if(mScroll == null) return;

		// Scrolling back toward the start, where x grows or y falls, resets the last index so that
		// wrapping resumes.
		if((mHorizontal && mScroll.transform.localPosition.x > _lastScrollViewPos.x)||
		   (!mHorizontal && mScroll.transform.localPosition.y < _lastScrollViewPos.y))
		   _lastUpdateRealIndex = 0;

		// Once the last updated index reaches maxIndex - minIndex, wrapping stops and the view is
		// kept within the panel so it cannot scroll past the end.
		if(_lastUpdateRealIndex >= (maxIndex - minIndex))
		{
			mScroll.restrictWithinPanel = true;
			mScroll.InvalidateBounds();
			return;
		}

		int itemSize = mHorizontal ? itemWidth : itemHeight;
		// This is half the span of the cell lines. For example, 12 children with rowNum 3 and
		// height 100 give 4 lines, so extents is 200 and ext2 is 400.
		float extents = itemSize * (mChildren.Count / rowNum) * 0.5f;
		Vector3[] corners = mPanel.worldCorners;

		for (int i = 0; i < 4; ++i)
		{
			Vector3 v = corners[i];
			// The panel corners are moved into this transform's space so they can be compared with
			// the children's local positions.
			v = mTrans.InverseTransformPoint(v);
			corners[i] = v;
		}
		
		Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);
		bool allWithinRange = true;
		float ext2 = extents * 2f;
		
		if (mHorizontal)
		{
			float min = corners[0].x - itemWidth;
			float max = corners[2].x + itemWidth;
			
			for (int i = 0, imax = mChildren.Count; i < imax; ++i)
			{
				Transform t = mChildren[i];
				float distance = t.localPosition.x - center.x;

				if (distance < -extents)
				{
					Vector3 pos = t.localPosition;
					pos.x += ext2;
					distance = pos.x - center.x;
					// A cell moves only when its new index lies within minIndex to maxIndex, and
					// when the two are equal there is no limit.
					int realIndex = Mathf.RoundToInt(pos.x / itemWidth);

					if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <=  maxIndex))
					{
						t.localPosition = pos;
						UpdateItem(t, i);
					}
					else allWithinRange = false;
				}
				else if (distance > extents)
				{
					Vector3 pos = t.localPosition;
					pos.x -= ext2;
					distance = pos.x - center.x;
					int realIndex = Mathf.RoundToInt(pos.x / itemWidth);
					
					if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <=  maxIndex))
					{
						t.localPosition = pos;
						UpdateItem(t, i);
					}
					else allWithinRange = false;
				}
				else if (mFirstTime) UpdateItem(t, i);

				// With cullContent set, cells outside the panel plus a margin of one cell are
				// hidden unless they are being pressed.
				if (cullContent)
				{
					distance += mPanel.clipOffset.x - mTrans.localPosition.x;
					if (!UICamera.IsPressed(t.gameObject))
						NGUITools.SetActive(t.gameObject, (distance > min && distance < max), false);
				}
			}
		}
		else
		{
			float min = corners[0].y - itemHeight;
			float max = corners[2].y + itemHeight;
			
			for (int i = 0, imax = mChildren.Count; i < imax; ++i)
			{
				Transform t = mChildren[i];
				if (t == null) continue;
				float distance = t.localPosition.y - center.y;

				if (distance < -extents)
				{
					Vector3 pos = t.localPosition;
					pos.y += ext2;
					distance = pos.y - center.y;
					int realIndex = Mathf.RoundToInt(pos.y / itemHeight);
					
					if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <=  maxIndex))
					{
						t.localPosition = pos;
						UpdateItem(t, i);
					}
					else allWithinRange = false;
				}
				else if (distance > extents)
				{
					Vector3 pos = t.localPosition;
					pos.y -= ext2;
					distance = pos.y - center.y;
					int realIndex = Mathf.RoundToInt(pos.y / itemHeight);

					if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <=  maxIndex))
					{
						t.localPosition = pos;
						UpdateItem(t, i);
					}
					else allWithinRange = false;
				}
				else if (mFirstTime) UpdateItem(t, i);
				
				if (cullContent)
				{
					distance += mPanel.clipOffset.y - mTrans.localPosition.y;
					if (!UICamera.IsPressed(t.gameObject))
						NGUITools.SetActive(t.gameObject, (distance > min && distance < max), false);
				}
			}
		}
		// Restricts the view to the panel only when some cell could not move because its index was
		// out of range.
		mScroll.restrictWithinPanel = !allWithinRange;
		mScroll.InvalidateBounds();
	}

	public void RemoveScrollView()
	{
		// Once mScroll is null, WrapContent returns at once.
		mScroll = null;
	}
}
