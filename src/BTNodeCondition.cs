using System;

/// <summary>
/// Succeeds when its check answers true for its parameter.
/// </summary>
public class BTNodeCondition : BTNode
{
    private Func<object, bool> _condition;
    private object _param;

    public BTNodeCondition(Func<object, bool> condition, object param)
    {
        _condition = condition;
        _param = param;
    }

    public override bool Execute()
    {
        return _condition != null && _condition(_param);
    }
}
