/// <summary>
/// Intrusive doubly linked list: the items derive from Node and carry their own links, so moving an
/// item between lists allocates nothing. A sentinel node closes the ring; GetEnd returns it, so a
/// walk runs from GetFirst() until node == GetEnd().
/// </summary>
public class LinkedList
{
    public class Node
    {
        public Node m_Next;
        public Node m_Prev;
    }

    private readonly Node m_Head = new Node();

    public LinkedList()
    {
        m_Head.m_Next = m_Head;
        m_Head.m_Prev = m_Head;
    }

    public Node GetFirst()
    {
        return m_Head.m_Next;
    }

    public Node GetLast()
    {
        return m_Head.m_Prev;
    }

    public Node GetEnd()
    {
        return m_Head;
    }

    public bool IsEmpty()
    {
        return m_Head.m_Next == m_Head;
    }

    public void PushFront(Node node)
    {
        InsertAfter(m_Head, node);
    }

    public void PushBack(Node node)
    {
        InsertAfter(m_Head.m_Prev, node);
    }

    /// <summary>
    /// Null when the list is empty.
    /// </summary>
    public Node PopFront()
    {
        if (IsEmpty())
        {
            return null;
        }
        Node node = m_Head.m_Next;
        Remove(node);
        return node;
    }

    public Node PopBack()
    {
        if (IsEmpty())
        {
            return null;
        }
        Node node = m_Head.m_Prev;
        Remove(node);
        return node;
    }

    /// <summary>
    /// Unlinks a node of this list; a node that is in no list is left alone.
    /// </summary>
    public void Remove(Node node)
    {
        if (node == null || node == m_Head || node.m_Next == null || node.m_Prev == null)
        {
            return;
        }
        node.m_Prev.m_Next = node.m_Next;
        node.m_Next.m_Prev = node.m_Prev;
        node.m_Next = null;
        node.m_Prev = null;
    }

    private static void InsertAfter(Node where, Node node)
    {
        node.m_Prev = where;
        node.m_Next = where.m_Next;
        where.m_Next.m_Prev = node;
        where.m_Next = node;
    }
}
