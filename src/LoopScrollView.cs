/*
 * Recycles the children of an NGUI grid so a few widgets scroll as an endless loop. Awake turns on
 * soft clipping and panel restriction on the parent panel and scroll view, and reads the cell size
 * and arrangement from the UIGrid. CheckChildCount copies the children into _itemList. LateUpdate
 * moves at most one end widget per frame, taking the one that has scrolled out and placing it past
 * the opposite end.
 */
using UnityEngine;
using System.Collections.Generic;
[RequireComponent(typeof(UIGrid))]
public class LoopScrollView : MonoBehaviour
{
    /// <summary>
    /// x and y are the cell width and height; z is 1 for a horizontal grid and w is 1 for a
    /// vertical one, so only one axis of the offset below is non-zero.
    /// </summary>
    private Vector4 _posParam;
    /// <summary>
    /// Kept in spatial order along the loop once items move, not in sibling order; index 0 is the
    /// leading end.
    /// </summary>
    private List<UIWidget> _itemList = new List<UIWidget>();
    private Transform _cachedTransform;
    void Awake()
    {
        _cachedTransform = transform;
        UIPanel panel = transform.GetComponentInParent<UIPanel>();
        if (panel)
        {
            panel.clipping = UIDrawCall.Clipping.SoftClip;
        }

        UIScrollView scrollView = transform.GetComponentInParent<UIScrollView>();
        if (scrollView)
        {
            scrollView.restrictWithinPanel = true;
        }

        UIGrid uiGrid = GetComponent<UIGrid>();
        _posParam = new Vector4(uiGrid.cellWidth, uiGrid.cellHeight, uiGrid.arrangement == UIGrid.Arrangement.Horizontal ? 1 : 0, uiGrid.arrangement == UIGrid.Arrangement.Vertical ? 1 : 0);
    }

	void Start ()
	{
        CheckChildCount();
	}
	
	void LateUpdate () {
        // With fewer than two items nothing can be swapped, so the child list is read again
        // instead, which picks up children added after Start.
        if (_itemList.Count > 1)
        {
            int checkVisibleIndex = -1;
            int newPosReferenceIndex = -1;
            int posDir = 0;
            bool firstWidgetShow = _itemList[0].isVisible;
            bool lastWidgetShow = _itemList[_itemList.Count - 1].isVisible;
            // If both ends are visible or both are hidden, neither end has scrolled out, so
            // nothing moves.
            if (firstWidgetShow == lastWidgetShow)
            {
                return;
            }

            if (firstWidgetShow)
            {
                checkVisibleIndex = _itemList.Count - 1;
                newPosReferenceIndex = 0;
                posDir = -1;
            }
            else if (lastWidgetShow)
            {
                checkVisibleIndex = 0;
                newPosReferenceIndex = _itemList.Count - 1;
                posDir = 1;
            }

            if(checkVisibleIndex > -1)
            {
                UIWidget tempWidget = _itemList[checkVisibleIndex];
                // Example: horizontal grid, cell width 100, first widget visible; posDir -1 gives
                // offset (-100, 0), which puts the last widget one cell before the first.
                Vector3 offset = new Vector3(posDir * _posParam.x * _posParam.z, -posDir * _posParam.y * _posParam.w, 0);
                tempWidget.cachedTransform.localPosition = _itemList[newPosReferenceIndex].cachedTransform.localPosition + offset;
                // Removing and then inserting keeps the list in spatial order, so the next frame
                // compares the new ends.
                _itemList.RemoveAt(checkVisibleIndex);
                _itemList.Insert(newPosReferenceIndex, tempWidget);
            }
        }
        else
        {
            CheckChildCount();
        }
	}

    void CheckChildCount()
    {
        // Rebuilds only when the count differs, so the looped order survives as long as the number
        // of children stays the same.
        if (_itemList.Count != _cachedTransform.childCount)
        {
            _itemList.Clear();
            for (int i = 0; i < _cachedTransform.childCount; ++i)
            {
                Transform childTrans = _cachedTransform.GetChild(i);
                UIWidget widget = childTrans.GetComponent<UIWidget>();
                _itemList.Add(widget);
            }
        }
    }
}
