/// <summary>
/// Runs its children in order while they succeed; succeeds when all did.
/// </summary>
public class BTNodeSequence : BTNode
{
    public override bool Execute()
    {
        for (int i = 0; i < _children.Count; i++)
        {
            if (!_children[i].Execute())
                return false;
        }
        return true;
    }
}
