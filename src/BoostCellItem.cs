/*
 * Runs one collapsible boost row in a scrolling table, with pooled BoostItem children under
 * itemsList. Init wires the row to its pool, scroll view and parent table. SetData fills the
 * children and waits for one table reposition to measure the expanded height. Expanding and
 * collapsing either jump the background height or play tweens between baseHeight and totalHeight.
 * While a tween runs, LateUpdate keeps the parent table repositioning. Release returns the
 * children to the pool so the row itself can be reused.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoostCellItem : MonoBehaviour
{
    public UISprite bg;
    public UIButton extendBtn;
    public UILabel titleLb;
    public UILabel basicEffectLb;
    public UILabel tempEffectLb;
    public UILabel timeLb;
    public UISprite line;
    public UITable itemsList;

    public UITweener extendBtnAnim;
    public TweenHeight extendFrameAnim;

    private GameObjectPool _itemPool;
    private UITable _table;
    private bool _inited;
    /// <summary>
    /// Children keyed by the string of their data's hash code; ClearItems walks it to give each one
    /// back to the pool.
    /// </summary>
    private Dictionary<string, BoostItem> _itemMap = new Dictionary<string, BoostItem>();

    public float baseHeight;
    public float totalHeight;
    /// <summary>
    /// An empty object kept as the last child of itemsList; its position after reposition marks
    /// where the items end.
    /// </summary>
    private GameObject _placeHolder;

    private bool _isExtend;
    private bool _inTween;


    /// <summary>
    /// Rows are reused, so the click and tween-finish delegates are added only on the first Init;
    /// adding them again would fire the handlers twice. Each Init starts the row collapsed.
    /// </summary>
    public void Init(GameObjectPool itemPool, UIScrollView view, UITable table)
    {
        _itemPool = itemPool;
        if (!_inited)
        {
            InitElements();
            _inited = true;
        }
        SetExtendState(false);
        // The drag component lets drags on the row scroll the view instead of being swallowed by
        // the row.
        UIDragScrollView dragView = GetComponent<UIDragScrollView>();
        if (dragView == null)
        {
            dragView = gameObject.AddComponent<UIDragScrollView>();
        }
        dragView.scrollView = view;
        _table = table;
        _inTween = false;
    }

    /// <summary>
    /// Returns children to the pool before dropping the pool reference, since ClearItems needs it.
    /// It also stops both tweens.
    /// </summary>
    public void Release()
    {
        ClearItems();
        _itemPool = null;
        extendBtnAnim.enabled = false;
        extendFrameAnim.enabled = false;
        UIDragScrollView dragView = GetComponent<UIDragScrollView>();
        if (dragView != null)
        {
            dragView.scrollView = null;
        }
        _table = null;
        _inTween = false;
    }

    private void InitElements()
    {
		// The background's height at first init is taken as the collapsed height and as the
		// tween's start value.
		baseHeight = bg.height;
        extendFrameAnim.from = (int)baseHeight;

        extendBtn.onClick.Add(new EventDelegate(OnExtendBtnClick));
        extendFrameAnim.AddOnFinished(new EventDelegate(OnExtendAnimFinish));
    }    

    private void CalcHeight()
    {
        // After reposition the placeholder sits below the last item, so its distance from the list
        // origin is the items' height. For example, baseHeight 80 and a placeholder y of -240 give
        // totalHeight 320, the tween target.
        float placeHolderHeight = Mathf.Abs((_placeHolder.transform.localPosition.y));
        totalHeight = baseHeight + placeHolderHeight;
        extendFrameAnim.to = (int)totalHeight;
    }

    public void SetData(BoostCellData data)
    {
        // Old children go back to the pool first, so a reused row never shows another row's items.
        ClearItems();
        titleLb.text = data.sum.title.ToString();
        BoostsConst.SetupEffectStr(basicEffectLb, data.sum.basicEffect);
        tempEffectLb.text = string.Empty;
        timeLb.text = string.Empty;
        foreach (BoostItemData ele in data.items)
        {
            AddItem(ele);
        }
        if (_placeHolder == null)
        {
            _placeHolder = new GameObject();
        }
        _placeHolder.transform.parent = itemsList.transform;
        _placeHolder.transform.SetAsLastSibling();
        // The handler removes itself after the first reposition, so each SetData measures height
        // once.
        itemsList.onReposition += OnItemRepositionFinish;
        // The list is activated for the reposition so its items are measured, then set back to
        // match the current expand state.
        itemsList.gameObject.SetActive(true);
        itemsList.Reposition();
        itemsList.gameObject.SetActive(_isExtend);
    }

    private void OnItemRepositionFinish()
    {
        CalcHeight();
        RefreshState();
        itemsList.onReposition -= OnItemRepositionFinish;
    }

    private void AddItem(BoostItemData data)
    {
        GameObject go = _itemPool.Allocate();
        BoostItem item = go.GetComponent<BoostItem>();
        item.transform.parent = itemsList.transform;
        // Dictionary.Add throws if two items in one SetData yield the same hash code string.
        _itemMap.Add(data.GetHashCode().ToString(), item);
        item.SetData(data);
    }

    private void ClearItems()
    {
        foreach (BoostItem item in _itemMap.Values)
        {
            item.Release();
            _itemPool.Release(item.gameObject);
        }
        _itemMap.Clear();
    }

    public void OnExtendBtnClick()
    {
        SwitchExtendStateWithAnim();        
    }

    public void RefreshState()
    {
        SetExtendState(_isExtend);
    }

    public void SetExtendState(bool isExtend)
    {
        _isExtend = isExtend;
		// Sets the background height immediately with no tween; used on Init and after measuring.
		bg.height = _isExtend ? (int) totalHeight : (int) baseHeight;
        itemsList.gameObject.SetActive(isExtend);
        SetLineState(isExtend);
        extendBtnAnim.Sample(isExtend ? 1.0f : 0.0f, false);
    }

    public void SetLineState(bool isExtend)
    {
        // The divider shows only when expanded and there is item content below the base height.
        if (isExtend && totalHeight>baseHeight)
        {
            line.gameObject.SetActive(true);
        }
        else
        {
            line.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Collapsing hides the list and divider at once. Expanding shows them only in
    /// OnExtendAnimFinish, after the frame has grown.
    /// </summary>
    public void SetExtendStateWithAnim(bool isExtend)
    {
        _inTween = true;
        if (isExtend)
        {
            extendBtnAnim.PlayForward();
            extendFrameAnim.PlayForward();
        }
        else
        {
            extendBtnAnim.PlayReverse();
            extendFrameAnim.PlayReverse();
            SetLineState(false);
            itemsList.gameObject.SetActive(false);
        }
    }

    public void SwitchExtendStateWithAnim()
    {
        _isExtend = !_isExtend;
        SetExtendStateWithAnim(_isExtend);
    }

    public void OnExtendAnimFinish()
    {
        _inTween = false;
        if (_isExtend)
        {
            SetLineState(true);
            itemsList.gameObject.SetActive(true);
        }        
    }

    /// <summary>
    /// While either tween runs, the parent table repositions each frame so rows below follow the
    /// changing height.
    /// </summary>
    void LateUpdate()
    {
        if (_inTween)
        {
            _table.repositionNow = true;
        }
    }
}
