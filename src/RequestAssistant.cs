/// <summary>
/// Keeps a count of blocking requests and shows the "FullScreenWait" system blocker while that
/// count is above zero. Block and CancelBlock change the count and then call Check, which shows or
/// hides the blocker only once GameEngine is ready. The LoaderBatch overloads act only for batches
/// with BlockScreen set, so each Block needs a matching CancelBlock.
/// </summary>
public class RequestAssistant
{
    private int _count;
    public RequestAssistant() { }

    /// <summary>
    /// BlockerNum is the count of blocking
    /// </summary>
    protected int BlockerNum
    {
        get { return _count; }
        set
        {
            if (_count != value)
            {
                _count = value;
            }
            if (_count < 0)
                _count = 0;
        }
    }

    public void Block()
    {
        _count++;
        Check();
    }

    private void Check()
    {
        if (_count > 0)
        {
            if (GameEngine.IsReady())
            {
                UI.UIManager.inst.ShowSystemBlocker("FullScreenWait", null);
            }
        }
        else if (GameEngine.IsReady())
        {
            UI.UIManager.inst.HideSystemBlocker("FullScreenWait", null);
        }
    }


    public void ShowRetry()
    {
        // Does nothing when no blocker of that name exists, for example before Block has shown
        // one.
        UnityEngine.GameObject blocker = UI.UIManager.inst.GetBlocker("FullScreenWait");
        if (blocker != null)
        {
            FullScreenWait wait = blocker.GetComponent<FullScreenWait>();
            wait.ShowRetry();
        }
    }

    public void CancelBlock()
    {
        _count--;
        Check();
    }

    public void ShowSystemBlocker(LoaderBatch info)
    {
        if (info.BlockScreen)
            Block();
    }

    public void HideSystemBlocker(LoaderBatch info)
    {
        if (info.BlockScreen)
            CancelBlock();
    }
}
