/// <summary>
/// Runs its children in order until one succeeds; succeeds when one did.
/// </summary>
public class BTNodeSelector : BTNode
{
    public override bool Execute()
    {
        for (int i = 0; i < _children.Count; i++)
        {
            if (_children[i].Execute())
                return true;
        }
        return false;
    }
}
