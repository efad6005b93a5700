/*
 * Extends StaticMapData with the live map: a BlockAgent that holds tile blocks and a KingdomAgent
 * that holds nearby kingdoms. Center, viewport, culling and disposal calls are forwarded to both
 * agents, while tile, block and search queries go only to the BlockAgent. Tile lookups go through
 * the block holding the coordinate, and reference lookups follow a tile's stored reference one
 * step. Two events republish the BlockAgent's request and enter callbacks.
 */
using UnityEngine;

public class DynamicMapData : StaticMapData
{
    private KingdomAgent m_KingdomAgent;
	private BlockAgent m_BlockAgent;

    public string LoadAssetPath = string.Empty;
    public string KingdomGround = string.Empty;

	public DynamicMapData()
	{
        m_KingdomAgent = new KingdomAgent(this);
		m_BlockAgent = new BlockAgent(this);
		// The agent's callbacks are bound to the Publish methods rather than to the events, so
		// subscribers added later still receive them.
		m_BlockAgent.OnRequestKingdomBlock = PublishRequestKingdomBlock;
		m_BlockAgent.OnEnterKingdomBlock = PublishEnterKingdomBlock;
	}
	public event System.Action OnRequestKingdomBlock;
	public event System.Action OnEnterKingdomBlock;

	public void Dispose(bool leave = true)
	{
        m_KingdomAgent.Dispose();
		m_BlockAgent.Dispose(leave);
	}

	public void ClearListeners()
	{
		// Removes every subscriber at once; the agent's bindings to the Publish methods stay in
		// place.
		this.OnRequestKingdomBlock = null;
		this.OnEnterKingdomBlock = null;
	}
	
	public void UpdateCenter(WorldCoordinate worldCoords)
	{
		m_BlockAgent.UpdateCenter(worldCoords);
        m_KingdomAgent.UpdateCenter(worldCoords);
	}

	public bool NeedRequestEnterKingdom(Coordinate location)
	{
		WorldCoordinate worldCoords = this.ConvertTileKXYToWorldCoordinate(location);
		return this.NeedRequestEnterKingdom(worldCoords);
	}

	public bool NeedRequestEnterKingdom(WorldCoordinate worldCoords)
	{
		return m_BlockAgent.NeedRequestEnterKingdom(worldCoords);
	}

	public void UpdateViewport(Rect viewport)
	{
		m_BlockAgent.UpdateViewport(viewport);
        m_KingdomAgent.UpdateViewport(viewport);
	}
	
	public void CullAndShow(Transform transform)
	{
		m_BlockAgent.CullAndShow(transform);
        m_KingdomAgent.CullAndShow(transform);
	}
	
    public void UpdateUI()
	{
		// Only blocks refresh their UI here; the kingdom agent has no UI step.
		m_BlockAgent.UpdateUI();
	}

	public TileData GetTileAt(Coordinate loc)
	{
		return this.GetTileAt(loc.K, loc.X, loc.Y);
	}

	public TileData GetTileAt(long k, long x, long y)
	{
		BlockData block = this.GetBlockAt(k, x, y);

		if (block != null)
		{
			return block.GetTileAt(k, x, y);
		}
        
		return null;
	}

	public TileData GetReferenceAt(long k, long x, long y)
	{ 
		TileData tileData = this.GetTileAt(k, x, y);

		// Both reference values must differ from -1. The target is looked up in the same K and
		// returned without following its own reference, and a tile without a reference is returned
		// itself. Null comes back when no block holds the coordinate or the target.
		if (tileData != null && tileData.ReferenceX != -1 && tileData.ReferenceY != -1)
		{
			return this.GetTileAt(k, tileData.ReferenceX, tileData.ReferenceY);
		}

		return tileData;
	}

	public TileData GetReferenceAt(Coordinate loc)
	{
		return this.GetReferenceAt(loc.K, loc.X, loc.Y);
	}
    
    public PVPTile GetPVPTile(Coordinate location)
    {
        TileData tileData = GetTileAt(location);
        if (tileData != null)
			return tileData.TileView;
        return null;
    }

	public TileData GetSingleNearFarmOrSwamill(Coordinate location)
	{
		return m_BlockAgent.GetSingleNearFarmOrSwamill(location);
	}

	public TileData GetSingleNearMonster(Coordinate location)
	{
		return m_BlockAgent.GetSingleNearMonster(location);
	}

	public TileData GetNearEmptyTileForCity(Coordinate location, bool ignoreWonderArea = false)
	{
		return m_BlockAgent.GetNearEmptyTileForCity(location, ignoreWonderArea);
	}

	public BlockData GetBlockAt(Coordinate location)
	{
		return this.GetBlockAt(location.K, location.X, location.Y);
	}

    public void DrawBlockBorders(Color color)
    {
        m_KingdomAgent.DrawBlockBorders(color);
        // Kingdom borders are drawn in the given color, and block IDs by the block agent.
        m_BlockAgent.DrawBlockID();
    }

	#region PRIVATE
	private BlockData GetBlockAt(Vector2 point)
	{
        Coordinate location = this.ConvertPixelPositionToTileKXY(point);
		return this.GetBlockAt(location);
	}

	private BlockData GetBlockAt(long k, long x, long y)
	{
		return m_BlockAgent.GetBlockAt(k, x, y);
	}

	public BlockData GetBlockByID(int blockID)
	{
		return m_BlockAgent.GetBlockByID(blockID);
	}

	public bool IsLoaded
	{ get { return m_BlockAgent.IsLoaded; } }

	private void PublishEnterKingdomBlock()
	{
		if (OnEnterKingdomBlock != null)
		{
			OnEnterKingdomBlock();
		}
	}

	private void PublishRequestKingdomBlock()
	{
		if (OnRequestKingdomBlock != null)
		{
			OnRequestKingdomBlock();
		}
	}
	#endregion
}
