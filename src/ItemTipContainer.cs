/*
 * Stacks tooltip parts in a table and sizes a background behind them. AddChild hides the
 * background and arms a one-frame countdown. The next Update measures the table and shows the
 * background 50 units taller than the content. IsFull adds a candidate object's height to the last
 * measured content height and checks the sum against a limit.
 */
using UnityEngine;

public class ItemTipContainer : MonoBehaviour
{
    public UITable table;
    public UISprite background;
    bool init = false;
    bool _isDestroy = false;
    int contentHeight;
    /// <summary>
    /// Frames to wait after AddChild before measuring. It is never reset, so later AddChild calls
    /// measure on the very next Update.
    /// </summary>
    int delay = 1;
    int MaxHeight = 1493;
    public void Clear()
    {
        
    }

    void Update()
    {
        if (init)
        {
            delay--;
            if (delay <= 0)
            {
                init = false;
                DelayHandler();
            }
        }
    }

    public void RefreshTable()
    {
        if (_isDestroy)
            return;
        table.Reposition();
    }

    public void AddChild(GameObject child)
    {
        init = true;
        child.transform.parent = table.transform;
        NGUITools.SetActive(background.gameObject, false);
        table.Reposition();
    }

    void OnDestroy()
    {
        _isDestroy = true;
    }    

    void DelayHandler()
    {
        if (_isDestroy)
            return;

        Bounds listBounds = NGUIMath.CalculateRelativeWidgetBounds(table.transform);
        contentHeight = (int)listBounds.size.y;
        background.height = contentHeight + 50;
        NGUITools.SetActive(background.gameObject, true);
    }

    public bool IsFull(GameObject go,Vector3 position)
    {

        Bounds listBounds = NGUIMath.CalculateRelativeWidgetBounds(go.transform);

        // contentHeight comes from the last DelayHandler run. For example, 1000 + 400 is below
        // 1493, so the result is not full.
        if (MaxHeight > contentHeight + listBounds.size.y)
        {
          
            return false;
        }

        return true;
    }
}
