using System;

/// <summary>
/// Runs its action with its parameter and succeeds.
/// </summary>
public class BTNodeAction : BTNode
{
    private Action<object> _action;
    private object _param;

    public BTNodeAction(Action<object> action, object param)
    {
        _action = action;
        _param = param;
    }

    public override bool Execute()
    {
        if (_action != null)
            _action(_param);
        return true;
    }
}
