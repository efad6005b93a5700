using UI;

/// <summary>
/// Base of the blockers that UIManager.ShowSystemBlocker puts above every dialog and popup (the
/// request wait, the error boxes). One instance per blocker name is kept; showing it again opens it
/// again with the new parameter.
/// </summary>
public class SystemBlocker : UIControler
{
    /// <summary>
    /// Hides this blocker through UIManager.
    /// </summary>
    public void HideSelf()
    {
        UIManager.inst.HideSystemBlocker(Type, null);
    }
}
