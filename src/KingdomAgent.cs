/// <summary>
/// Keeps at most nine KingdomData objects, for the kingdom holding the center and its eight
/// neighbours, recycling them between a free list and a most-recently-used list. UpdateCenter
/// resets the hit count, then each of the nine kingdom coordinates either moves its existing node
/// to the front of the used list and counts a hit, or queues a pooled request. End then disposes
/// nodes past the hit count from the back, which are the ones not found this round, and fills each
/// request from a freed node pushed to the front. CullAndShow forwards to kingdoms only after
/// UpdateViewport has marked a change.
/// </summary>
public class KingdomAgent
{
    class KingdomNode : LinkedList.Node
    {
        public KingdomData m_Kingdom = new KingdomData();
        public KingdomNode()
        {
        }
    }

    class KingdomRequest : LinkedList.Node
    {
        public int KingdomX;
        public int KingdomY;
        public KingdomRequest()
        {
        }
    }

    private int m_UsedNodeCount = 0;
    private LinkedList m_FreeNodeList = new LinkedList();
    private LinkedList m_UsedNodeList = new LinkedList();
    private LinkedList m_RequestList = new LinkedList();
    
    private ObjectPool<KingdomRequest> m_RequestPool = new ObjectPool<KingdomRequest>();

    private int m_HitCount = 0;
    private UnityEngine.Rect m_Viewport;
    private bool m_ViewportChanged = false;

    private DynamicMapData m_MapData;

    public KingdomAgent(DynamicMapData mapData)
    {
        m_MapData = mapData;
        for (int i = 0; i < 9; i++)
        {
            KingdomNode node = new KingdomNode();
            m_FreeNodeList.PushBack(node);
        }
    }

    public void UpdateCenter(WorldCoordinate center)
    {
        WorldCoordinate kingdomCoords = m_MapData.CalculateKingdomCoordinate(center);
        int x = kingdomCoords.X;
        int y = kingdomCoords.Y;

        WorldCoordinate current = new WorldCoordinate(x, y);
        WorldCoordinate left = new WorldCoordinate(x - 1, y);
        WorldCoordinate right = new WorldCoordinate(x + 1, y);
        WorldCoordinate bottom = new WorldCoordinate(x, y - 1);
        WorldCoordinate top = new WorldCoordinate(x, y + 1);
        WorldCoordinate bottomLeft = new WorldCoordinate(x - 1, y - 1);
        WorldCoordinate topLeft = new WorldCoordinate(x - 1, y + 1);
        WorldCoordinate bottomRight = new WorldCoordinate(x + 1, y - 1);
        WorldCoordinate topRight = new WorldCoordinate(x + 1, y + 1);

        Begin();
        SortOrRequest(current);
        SortOrRequest(left);
        SortOrRequest(right);
        SortOrRequest(bottom);
        SortOrRequest(top);
        SortOrRequest(bottomLeft);
        SortOrRequest(topLeft);
        SortOrRequest(bottomRight);
        SortOrRequest(topRight);
        End();
    }

    public void DrawBlockBorders(UnityEngine.Color color)
    {
        for (LinkedList.Node node = m_UsedNodeList.GetFirst(), end = m_UsedNodeList.GetEnd(); node != end; node = node.m_Next)
        {
            KingdomNode kingdomNode = node as KingdomNode;
            kingdomNode.m_Kingdom.DrawBlockBorders(color);
        }
    }

    private void Begin()
    {
        m_HitCount = 0;
    }

    private void End()
    {
        while (m_UsedNodeCount > m_HitCount)
        {
            KingdomNode node = m_UsedNodeList.PopBack() as KingdomNode;
            node.m_Kingdom.Dispose();
            m_FreeNodeList.PushBack(node);
            m_UsedNodeCount--;
        }

        while (!m_RequestList.IsEmpty())
        {
            KingdomRequest request = m_RequestList.PopFront() as KingdomRequest;
            KingdomNode node = m_FreeNodeList.PopFront() as KingdomNode;
            node.m_Kingdom.Reset(request.KingdomX, request.KingdomY, m_MapData);
            m_UsedNodeList.PushFront(node);
            m_UsedNodeCount++;
            m_RequestPool.Release(request);
        }
    }

    private void SortOrRequest(WorldCoordinate kingdomCoords)
    {
        KingdomNode kingdomNode = GetKingdomNodeAt(kingdomCoords);

        if (kingdomNode != null)
        {
            m_UsedNodeList.Remove(kingdomNode);
            m_UsedNodeList.PushFront(kingdomNode);
            m_HitCount++;
        }
        else
        {
            KingdomRequest request = m_RequestPool.Allocate();
            request.KingdomX = kingdomCoords.X;
            request.KingdomY = kingdomCoords.Y;
            m_RequestList.PushBack(request);
        }
    }

    private KingdomNode GetKingdomNodeAt(WorldCoordinate kingdomCoords)
    {
        int x = kingdomCoords.X;
        int y = kingdomCoords.Y;

        for (LinkedList.Node node = m_UsedNodeList.GetFirst(), end = m_UsedNodeList.GetEnd(); node != end; node = node.m_Next)
        {
            KingdomNode kingdomNode = node as KingdomNode;

            if (kingdomNode.m_Kingdom.KingdomX == x && kingdomNode.m_Kingdom.KingdomY == y)
            {
                return kingdomNode;
            }
        }
        return null;
    }

    public void UpdateViewport(UnityEngine.Rect viewport)
    {
        m_Viewport = viewport;
        m_ViewportChanged = true;
    }

    public void CullAndShow(UnityEngine.Transform transform)
    {
        if (m_ViewportChanged)
        {
            for (LinkedList.Node node = m_UsedNodeList.GetFirst(), end = m_UsedNodeList.GetEnd(); node != end; node = node.m_Next)
            {
                KingdomNode agentNode = node as KingdomNode;
                agentNode.m_Kingdom.CullAndShow(m_Viewport, transform);
            }
            m_ViewportChanged = false;
        }
    }

    public void Dispose()
    {
        while (!m_UsedNodeList.IsEmpty())
        {
            KingdomNode node = m_UsedNodeList.PopFront() as KingdomNode;
            node.m_Kingdom.Dispose();
            m_FreeNodeList.PushBack(node);
        }

        while (!m_RequestList.IsEmpty())
        {
            KingdomRequest request = m_RequestList.PopFront() as KingdomRequest;
            m_RequestPool.Release(request);
        }

        m_UsedNodeCount = 0;
        m_HitCount = 0;
    }
}
