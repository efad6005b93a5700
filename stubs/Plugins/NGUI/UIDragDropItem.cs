// Replacement for the NGUI widget library: UIDragDropItem, an item the user drags (or drags a copy
// of, with cloneOnDrag) and drops on a surface: it follows the drag and, when dropped, goes back
// under its parent (a dragged copy is destroyed).
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
	/// <summary>Drags a copy of the item instead of the item itself.</summary>
	public bool cloneOnDrag = false;

	protected Transform mTrans;
	protected Transform mParent;
	protected UICamera.MouseOrTouch mTouch;
	protected bool mDragging = false;

	/// <summary>Set on the copy made by cloneOnDrag; the copy goes away when dropped.</summary>
	bool mIsClone;

	/// <summary>On the original while its copy is dragged: the copy, which gets the drag.</summary>
	UIDragDropItem mCloneItem;

	protected virtual void Awake()
	{
		mTrans = transform;
	}

	/// <summary>Remembers the pointer that went down on the item.</summary>
	protected virtual void OnPress(bool isPressed)
	{
		if (isPressed && enabled) mTouch = UICamera.currentTouch;
	}

	/// <summary>Starts dragging the item, or a copy of it with cloneOnDrag.</summary>
	protected virtual void OnDragStart()
	{
		if (!enabled) return;
		if (mTouch == null) mTouch = UICamera.currentTouch;
		if (cloneOnDrag)
		{
			GameObject clone = NGUITools.AddChild(transform.parent != null ? transform.parent.gameObject : null, gameObject);
			clone.transform.localPosition = transform.localPosition;
			clone.transform.localRotation = transform.localRotation;
			clone.transform.localScale = transform.localScale;
			UIDragDropItem item = clone.GetComponent<UIDragDropItem>();
			if (item == null) return;
			item.cloneOnDrag = false;
			item.mIsClone = true;
			item.mTrans = clone.transform;
			item.mTouch = mTouch;
			if (mTouch != null) mTouch.dragged = clone;
			mCloneItem = item;
			item.OnDragDropStart();
		}
		else
		{
			if (mTouch != null) mTouch.dragged = gameObject;
			OnDragDropStart();
		}
	}

	/// <summary>The dragged item follows the pointer.</summary>
	protected virtual void OnDrag(Vector2 delta)
	{
		if (mCloneItem != null)
		{
			mCloneItem.OnDrag(delta);
			return;
		}
		if (!mDragging || !enabled) return;
		OnDragDropMove(delta);
	}

	/// <summary>Drops the dragged item on what is under the pointer.</summary>
	protected virtual void OnDragEnd()
	{
		if (mCloneItem != null)
		{
			UIDragDropItem copy = mCloneItem;
			mCloneItem = null;
			copy.OnDragEnd();
			return;
		}
		if (!mDragging || !enabled) return;
		OnDragDropRelease(UICamera.hoveredObject);
	}

	protected virtual void OnDragDropStart()
	{
		if (mTrans == null) mTrans = transform;
		mDragging = true;
		mParent = mTrans.parent;
	}

	protected virtual void OnDragDropMove(Vector2 delta)
	{
		mTrans.localPosition = mTrans.localPosition + new Vector3(delta.x, delta.y, 0f);
	}

	/// <summary>Ends the drag: the item goes back under its parent, a dragged copy is destroyed.</summary>
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mDragging = false;
		if (mTouch != null && mTouch.dragged == gameObject) mTouch.dragged = null;
		if (mParent != null && mTrans.parent != mParent) mTrans.SetParent(mParent, true);
		UIGrid grid = mParent != null ? mParent.GetComponent<UIGrid>() : null;
		if (grid != null) grid.repositionNow = true;
		UITable table = mParent != null ? mParent.GetComponent<UITable>() : null;
		if (table != null) table.repositionNow = true;
		OnDragDropEnd();
	}

	protected virtual void OnDragDropEnd()
	{
		if (mIsClone) NGUITools.Destroy(gameObject);
	}
}
