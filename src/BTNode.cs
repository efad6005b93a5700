using System.Collections.Generic;

/// <summary>
/// Node of the small behaviour trees the battle AI picks its action with. Execute answers whether
/// the node succeeded; composite nodes hold child nodes.
/// </summary>
public abstract class BTNode
{
    public string NodeName = string.Empty;

    protected List<BTNode> _children = new List<BTNode>();

    public void AddNode(BTNode node)
    {
        if (node != null)
            _children.Add(node);
    }

    public abstract bool Execute();

    public virtual void Reset()
    {
        for (int i = 0; i < _children.Count; i++)
            _children[i].Reset();
    }
}
