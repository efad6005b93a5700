/*
 * Wraps scroll children in an endless strip. Any child more than half the strip's length from the
 * panel center moves by one full strip length to the opposite end, but only if its new index is
 * allowed, and then UpdateItem refreshes it. If any move is refused, restrictWithinPanel is turned
 * on so scrolling stops at the end of the allowed range. Horizontal and vertical layouts run the
 * same steps on x and on y.
 */
using UnityEngine;

public class MyWrapContent : UIWrapContent
{
    public override void WrapContent()
    {
        // Half the total strip length. Example: an itemSize of 860 with four children gives
        // extents 1720, so ext2 is 3440.
        float extents = itemSize * mChildren.Count * 0.5f;
        Vector3[] corners = mPanel.worldCorners;

        // Converts the panel corners into this transform's local space so they compare directly
        // with the children's localPosition.
        for (int i = 0; i < 4; ++i)
        {
            Vector3 v = corners[i];
            v = mTrans.InverseTransformPoint(v);
            corners[i] = v;
        }

        // Midpoint of the bottom-left and top-right corners, which is the view center.
        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);
        bool allWithinRange = true;
        float ext2 = extents * 2f;

        if (mHorizontal)
        {
            float min = corners[0].x - itemSize;
            float max = corners[2].x + itemSize;

            for (int i = 0, imax = mChildren.Count; i < imax; ++i)
            {
                Transform t = mChildren[i];
                float distance = t.localPosition.x - center.x;

                // Example: with center.x at 0 and extents at 1720, a child at -1800 moves right by
                // 3440 to 1640.
                if (distance < -extents)
                {
                    Vector3 pos = t.localPosition;
                    pos.x += ext2;
                    distance = pos.x - center.x;
                    // Index of the new slot, rounded: 1640 / 860 = 1.9, which rounds to 2.
                    int realIndex = Mathf.RoundToInt(pos.x / itemSize);

                    // When minIndex equals maxIndex the range is unlimited; otherwise an
                    // out-of-range slot leaves the child in place and marks the wrap as refused.
                    if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <= maxIndex))
                    {
                        t.localPosition = pos;
                        UpdateItem(t, i);
                    }
                    else allWithinRange = false;
                }
                else if (distance > extents)
                {
                    // Mirror case: a child more than extents right of center moves left by one
                    // strip.
                    Vector3 pos = t.localPosition;
                    pos.x -= ext2;
                    distance = pos.x - center.x;
                    int realIndex = Mathf.RoundToInt(pos.x / itemSize);

                    if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <= maxIndex))
                    {
                        t.localPosition = pos;
                        UpdateItem(t, i);
                    }
                    else allWithinRange = false;
                }
                else if (mFirstTime) UpdateItem(t, i);

                if (cullContent)
                {
                    distance += mPanel.clipOffset.x - mTrans.localPosition.x;
                }
            }
        }
        else
        {
            // Same steps as the horizontal branch, on the y axis.
            float min = corners[0].y - itemSize;
            float max = corners[2].y + itemSize;

            for (int i = 0, imax = mChildren.Count; i < imax; ++i)
            {
                Transform t = mChildren[i];
                float distance = t.localPosition.y - center.y;

                if (distance < -extents)
                {
                    Vector3 pos = t.localPosition;
                    pos.y += ext2;
                    distance = pos.y - center.y;
                    int realIndex = Mathf.RoundToInt(pos.y / itemSize);

                    if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <= maxIndex))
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
                    int realIndex = Mathf.RoundToInt(pos.y / itemSize);

                    if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <= maxIndex))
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
                }
            }
        }

        // Turned on only when a wrap was refused, so the scroll view is held inside the panel at
        // the ends of a limited range.
        mScroll.restrictWithinPanel = !allWithinRange;
    }
}
