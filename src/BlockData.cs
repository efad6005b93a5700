/*
 * Keeps one rectangular block of a kingdom's tiles: a checkerboard array of TileData, the block's
 * tile origin, world origin and pixel rectangle, and a load state made of two bit flags. Reset
 * moves the block over the block containing a location and positions its tiles. BeginLoading then
 * reads the block's binary terrain asset asynchronously; parsing it sets the static flag, while
 * EndLoading sets the dynamic one. UpdateViewport marks the view dirty for the next CullAndShow,
 * and the search methods pick the nearest suitable tile by squared world distance. BlockHeader and
 * BlockReference read and write the asset's records.
 */
using System.IO;
using UnityEngine;
using DB;

public class BlockData
{
    #region LoadState   
    /// <summary>
    /// Bit flags combined in m_State: StaticLoaded is set once the terrain asset is parsed,
    /// DynamicLoaded is set by EndLoading, and Loaded (value 3) requires both.
    /// </summary>
    public static class LoadState
    {
        public const int Unloaded = 0;
        public const int StaticLoaded = 1;
        public const int DynamicLoaded = 2;
        public const int Loaded = StaticLoaded | DynamicLoaded;
    }
    #endregion

    #region JSON
    public const string TERRAIN_JSON = "TERRAIN";
    public const string REFERENCE_JSON = "REFERENCE";
    public const string X_JSON = "X";
    public const string Y_JSON = "Y";
    public const string X_REF_JSON = "X_REF";
    public const string Y_REF_JSON = "Y_REF";
    #endregion
    
    /// <summary>
    /// Asset path built in Reset from the map data's LoadAssetPath and the block indexes;
    /// LoadTerrain requests it and the warning and error messages quote it.
    /// </summary>
    private string m_JsonFilePath;

    /// <summary>
    /// Indexed [x, y] relative to m_Origin. Only cells whose two indexes share parity hold a tile
    /// and the rest stay null, so anything that walks the array must skip null cells.
    /// </summary>
    private TileData[,] m_Tiles;
    private Coordinate m_Origin = new Coordinate();
    private WorldCoordinate m_WorldOrigin = new WorldCoordinate();
    private Rect m_Dimension = new Rect();
    
    /// <summary>
    /// Combination of LoadState flags; Reset and Dispose clear it to Unloaded.
    /// </summary>
    private int m_State;

	public BlockData()
    {
    }

    public Rect Viewport { get; protected set; }
    /// <summary>
    /// Set by UpdateViewport and cleared by CullAndShow once it has run, so culling work happens at
    /// most once per viewport change.
    /// </summary>
    bool m_ViewportChanged;
    /// <summary>
    /// Whether the block overlapped the viewport on the last cull, so tiles are hidden only once
    /// when the block leaves the view.
    /// </summary>
    bool m_LastDisplaying;

    public DynamicMapData MapData
    { get { return m_MapData; } }
    public bool IsLoaded
    { get { return m_State == LoadState.Loaded; } }
    /// <summary>
    /// True once either load flag is set, so a block can be culled and shown after its terrain
    /// parse alone or after EndLoading alone, before IsLoaded is true.
    /// </summary>
    public bool CanShow
    { get { return (m_State & LoadState.StaticLoaded) > 0 || (m_State & LoadState.DynamicLoaded) > 0; } }

    /// <summary>
    /// Derived from the origin each time it is read, so it follows the latest Reset.
    /// </summary>
    public int BlockID
    { get { return CalculateBlockID(m_Origin.X, m_Origin.Y, m_MapData); } }
    public long KingdomID
    { get { return m_Origin.K; } }

    public Coordinate Origin
    { get { return m_Origin; } }
    public WorldCoordinate WorldOrigin
    { get { return m_WorldOrigin; }}
    public Rect Dimension
    { get { return m_Dimension; } }
    #region PRIVATE

    private DynamicMapData m_MapData;

    /// <summary>
    /// Init block.
    /// Block size should be fixed after initialization.
    /// </summary>
    private void InitBlock()
    {
        // The array is sized from the map data's TilesPerBlock, which is why Reset rebuilds it
        // only when the map data object changes.
        int tilesPerBlockX = (int)m_MapData.TilesPerBlock.x;
        int tilesPerBlockY = (int)m_MapData.TilesPerBlock.y;
        m_Tiles = new TileData[tilesPerBlockX, tilesPerBlockY];

        for (int i = 0; i < tilesPerBlockX; i++)
        {
            for (int j = 0; j < tilesPerBlockY; j++)
            {
                // & binds tighter than ^, so this tests (i & 1) ^ (j & 1). Cells whose indexes are
                // both even or both odd get a tile, e.g. (0,0) and (1,1) but not (0,1); an 8 by 8
                // block holds 32 tiles.
                if ((i & 1 ^ j & 1) == 0)
                {
                    TileData tileData = new TileData(this);
                    m_Tiles[i, j] = tileData;
                }
                else
                {
                    m_Tiles[i, j] = null;
                }
            }
        }
    }
    #endregion

    #region ADD&REMOVE
    public void Reset(Coordinate location, DynamicMapData mapData)
    {
        // Tiles are reallocated only for a different map data instance; otherwise the existing
        // TileData objects are reused and reset below.
        if (m_MapData != mapData)
        {
            m_MapData = mapData;
            this.InitBlock();
        }

        int blockXIndex = m_MapData.GetBlockXIndexByTileX((int)location.X);
        int blockYIndex = m_MapData.GetBlockYIndexByTileY((int)location.Y);
        int tilesPerBlockX = (int)m_MapData.TilesPerBlock.x;
        int tilesPerBlockY = (int)m_MapData.TilesPerBlock.y;
        
        // The path names the block by its X and Y block indexes, so every location inside the same
        // block maps to the same asset.
        m_JsonFilePath = string.Format(mapData.LoadAssetPath + "k{0}_x{1}_y{2}", 1, blockXIndex, blockYIndex);

        m_Origin.K = location.K;
        // The origin snaps to the block's first tile: with 8 tiles per block and block X index 2,
        // m_Origin.X is 16 whatever the location's own X was.
        m_Origin.X = blockXIndex * tilesPerBlockX;
        m_Origin.Y = blockYIndex * tilesPerBlockY;
        
        Vector3 pixelPos = m_MapData.ConvertTileKXYToPixelPosition(m_Origin);
        m_Dimension.x = pixelPos.x;
        m_Dimension.y = pixelPos.y;
        m_Dimension.width = m_MapData.PixelsPerBlock.x;
        // Height is negative because tile rows run downward in pixel space (see Position.y below).
        // This is why CullAndShow and the tile checks pass allowInverse to Overlaps and Contains.
        m_Dimension.height = -m_MapData.PixelsPerBlock.y;
        m_WorldOrigin = m_MapData.ConvertPixelPositionToWorldCoordinate(pixelPos);

        for (int i = 0; i < tilesPerBlockX; i++)
        {
            for (int j = 0; j < tilesPerBlockY; j++)
            {
                TileData tileData = m_Tiles[i, j];

                if (tileData != null)
                {
                    tileData.Reset();
                    // Coordinate is a struct, so this copies the origin before the offsets i and j
                    // are added. The tile's Location becomes its absolute tile coordinate, e.g.
                    // origin (K, 16, 24) with i = 3 and j = 5 gives (K, 19, 29).
                    tileData.Location = m_Origin;
                    tileData.Location.X += i;
                    tileData.Location.Y += j;

                    tileData.WorldLocation = m_WorldOrigin;
                    tileData.WorldLocation.X += i;
                    tileData.WorldLocation.Y += j;

                    // Each index step moves a quarter tile in pixels, to the right for i and
                    // downward for j.
                    tileData.Position.x = m_Dimension.x + m_MapData.PixelsPerQuarterTile.x * i;
                    tileData.Position.y = m_Dimension.y - m_MapData.PixelsPerQuarterTile.y * j;
                    tileData.Position.z = 0.0f;
                }
            }
        }

        // Cleared so that BeginLoading will request the new block's terrain.
        m_State = LoadState.Unloaded;
    }

    /// <summary>
    /// Keeps the tile array and map data for reuse by a later Reset; only tile contents, origin,
    /// rectangle and state are cleared. m_MapData must already be set, so this needs a prior Reset.
    /// </summary>
    public void Dispose()
    {
        int tilesPerBlockX = (int)m_MapData.TilesPerBlock.x;
        int tilesPerBlockY = (int)m_MapData.TilesPerBlock.y;

        for (int i = 0; i < tilesPerBlockX; i++)
        {
            for (int j = 0; j < tilesPerBlockY; j++)
            {
                TileData tileData = m_Tiles[i, j];

                if (tileData != null)
                {
                    tileData.Reset();
                }
            }
        }

        m_Origin = new Coordinate();
        m_Dimension = new Rect();
        m_State = LoadState.Unloaded;
    }
    #endregion

    #region UPDATE
    public void UpdateViewport(Rect viewport)
    {
        this.Viewport = viewport;
        this.m_ViewportChanged = true;
    }

    /// <summary>
    /// Cull graphics object.
    /// </summary>
    public void CullAndShow(Transform transform)
    {
        // When nothing is loaded yet the flag is left set, so the cull runs on the first call
        // after loading even without a new viewport.
        if (!m_ViewportChanged || !this.CanShow)
        {
            return;
        }

        int tilesPerBlockX = (int)m_MapData.TilesPerBlock.x;
        int tilesPerBlockY = (int)m_MapData.TilesPerBlock.y;

        // The whole block's rectangle is tested first, so a block out of view costs no per-tile
        // checks.
        bool isDisplaying = Viewport.Overlaps(m_Dimension, true);

        if (isDisplaying)
        {
            for (int i = 0; i < tilesPerBlockX; i++)
            {
                for (int j = 0; j < tilesPerBlockY; j++)
                {
                    TileData tileData = m_Tiles[i, j];
                    // ShowOrHide skips null cells itself and tests each tile's Position against
                    // the viewport.
                    ShowOrHide(this.Viewport, tileData);
                }
            }
        }
        else
        {
            // Tiles are hidden only on the call where the block leaves the view; later calls while
            // it is still outside do nothing.
            if (m_LastDisplaying)
            {
                for (int i = 0; i < tilesPerBlockX; i++)
                {
                    for (int j = 0; j < tilesPerBlockY; j++)
                    {
                        TileData tileData = m_Tiles[i, j];

                        if (tileData != null)
                        {
                            tileData.Hide();
                        }
                    }
                }
            }
        }

        m_LastDisplaying = isDisplaying;
        m_ViewportChanged = false;
    }

    /// <summary>
    /// Runs regardless of the viewport-change flag and the load state, refreshing only tiles whose
    /// Position lies inside the last viewport.
    /// </summary>
    public void UpdateUI()
    {
        int tilesPerBlockX = (int)m_MapData.TilesPerBlock.x;
        int tilesPerBlockY = (int)m_MapData.TilesPerBlock.y;

        for (int i = 0; i < tilesPerBlockX; i++)
        {
            for (int j = 0; j < tilesPerBlockY; j++)
            {
                TileData tileData = m_Tiles[i, j];
                UpdateTileUI(this.Viewport, tileData);
            }
        }
    }

    #endregion
    
    #region LOAD
    public void BeginLoading()
    {
        // A new terrain request is made only while no load flag is set.
        if(m_State == LoadState.Unloaded)
        {
            this.LoadTerrain();
        }
    }

    public void EndLoading()
    {
        // Independent of the terrain load: IsLoaded becomes true only once this and the terrain
        // parse have both happened, in either order.
        m_State |= LoadState.DynamicLoaded;
    }
    #endregion

    #region ACCESS
    /// <summary>
    /// Tests against the whole rectangle, including cells that hold no tile. With origin X 16 and 8
    /// tiles per block, x 23 is inside (index 7) and x 24 is not. A different K is never contained.
    /// </summary>
    public bool ContainsPoint(long k, long x, long y)
    {
        if(m_Origin.K != k)
        {
            return false;
        }

        int tilesPerBlockY = (int)m_MapData.TilesPerBlock.y;

        long tileIndexX = x - m_Origin.X;
        long tileIndexY = y - m_Origin.Y;
        int tilesPerBlockX = (int)m_MapData.TilesPerBlock.x;

        return 0 <= tileIndexX && tileIndexX < tilesPerBlockX && 0 <= tileIndexY && tileIndexY < tilesPerBlockY;
    }

    public bool ContainsPoint(Coordinate location)
    {
        return this.ContainsPoint(location.K, location.X, location.Y);
    }
    
    public bool ContainsPoint(Vector2 point)
    {
        // The pixel point is converted to a tile coordinate first, so its K comes from that
        // conversion.
        Coordinate location = m_MapData.ConvertPixelPositionToTileKXY(point);
        return this.ContainsPoint(location);
    }

    public TileData GetTileAt(long k, long x, long y)
    {
        if(this.ContainsPoint(k, x, y))
        {
            // Indexes are relative to the origin; for a contained point on an empty checkerboard
            // cell this returns null.
            return m_Tiles[x - m_Origin.X, y - m_Origin.Y];
        }

        return null;
    }

    public TileData GetTileAt(Coordinate location)
    {
        return this.GetTileAt(location.K, location.X, location.Y);
    }

    /// <summary>
    /// Takes absolute tile coordinates in this block's K, not array indexes; ParseBinary uses it
    /// for reference records.
    /// </summary>
    private TileData GetTileAt(int x, int y)
    {
        return this.GetTileAt(m_Origin.K, x, y);
    }

    public TileData GetSingleNearFarmOrSwamill(Coordinate location)
    {
        int tilesPerBlockX = (int)m_MapData.TilesPerBlock.x;
        int tilesPerBlockY = (int)m_MapData.TilesPerBlock.y;
        
        // Distance is measured in world coordinates from the given location, which need not lie in
        // this block.
        WorldCoordinate worldCoords = m_MapData.ConvertTileKXYToWorldCoordinate(location);

        TileData nearTile = null;
        float minDistanceSquared = float.MaxValue;
        
        for (int i = 0; i < tilesPerBlockX; i++)
        {
            for (int j = 0; j < tilesPerBlockY; j++)
            {
                TileData tileData = m_Tiles[i, j];

                // Only unowned tiles (OwnerID 0) of type Resource1 or Resource2 are candidates.
                if (tileData != null && tileData.OwnerID == 0 && (tileData.TileType == TileType.Resource1 || tileData.TileType == TileType.Resource2))
                {
                    WorldCoordinate targetWC = m_MapData.ConvertTileKXYToWorldCoordinate(tileData.Location);
                    float distSq = WorldCoordinate.DistanceSquared(worldCoords, targetWC);

                    // Strict < keeps the first tile found on ties. A tile that already has a march
                    // heading to it is skipped, and null is returned when no candidate remains.
                    if (distSq < minDistanceSquared && !DBManager.inst.DB_March.HasMarchTowardTargetLocation(tileData.Location))
                    {
                        nearTile = tileData;
                        minDistanceSquared = distSq;
                    }
                }
            }
        }

        return nearTile;
    }

    public TileData GetSingleNearMonster(Coordinate location)
    {
        int tilesPerBlockX = (int)m_MapData.TilesPerBlock.x;
        int tilesPerBlockY = (int)m_MapData.TilesPerBlock.y;

        WorldCoordinate worldCoords = m_MapData.ConvertTileKXYToWorldCoordinate(location);

        TileData nearTile = null;
        float minDistanceSquared = float.MaxValue;

        for (int i = 0; i < tilesPerBlockX; i++)
        {
            for (int j = 0; j < tilesPerBlockY; j++)
            {
                TileData tileData = m_Tiles[i, j];

                // Same nearest search as GetSingleNearFarmOrSwamill, but for unowned Encounter
                // tiles of level 1.
                if (tileData != null && tileData.OwnerID == 0 && tileData.TileType == TileType.Encounter && tileData.Level == 1)
                {
                    WorldCoordinate targetWC = m_MapData.ConvertTileKXYToWorldCoordinate(tileData.Location);
                    float distSq = WorldCoordinate.DistanceSquared(worldCoords, targetWC);

                    if (distSq < minDistanceSquared && !DBManager.inst.DB_March.HasMarchTowardTargetLocation(tileData.Location))
                    {
                        nearTile = tileData;
                        minDistanceSquared = distSq;
                    }
                }
            }
        }

        return nearTile;
    }

    /// <summary>
    /// A tile qualifies when it exists, does not use a reference, and is Terrain or None.
    /// WonderTree qualifies only when ignoreWonderArea is false, so passing true excludes
    /// WonderTree tiles.
    /// </summary>
    private static bool CanTeleport(TileData tileData, bool ignoreWonderArea)
    {
        if (null == tileData || tileData.UseReference == true)
        {
            return false;
        }

        return tileData.TileType == TileType.Terrain || 
               ((ignoreWonderArea == false) && tileData.TileType == TileType.WonderTree) || 
               tileData.TileType == TileType.None; 
    }
    
    /// <summary>
    /// Returns the nearest tile whose four-tile footprint is free: the tile itself, (X-1, Y+1),
    /// (X+1, Y+1) and (X, Y+2). Unlike the other searches, it checks neither marches nor ownership.
    /// </summary>
    public TileData GetNearEmptyTileForCity(Coordinate location, bool ignoreWonderArea)
    {
        int tilesPerBlockX = (int)m_MapData.TilesPerBlock.x;
        int tilesPerBlockY = (int)m_MapData.TilesPerBlock.y;

        int tilesPerKingdomX = (int)m_MapData.TilesPerKingdom.x;
        int tilesPerKingdomY = (int)m_MapData.TilesPerKingdom.y;

        WorldCoordinate worldCoords = m_MapData.ConvertTileKXYToWorldCoordinate(location);

        TileData nearTile = null;
        float minDistanceSquared = float.MaxValue;

        for (int i = 0; i < tilesPerBlockX; i++)
        {
            for (int j = 0; j < tilesPerBlockY; j++)
            {
                TileData tileData = m_Tiles[i, j];

                if (tileData == null)
                    continue;

                Coordinate checkCoord = tileData.Location;
                Coordinate checkBottomLeft  = new Coordinate(checkCoord.K, checkCoord.X - 1, checkCoord.Y + 1);
                Coordinate checkBottomRight = new Coordinate(checkCoord.K, checkCoord.X + 1, checkCoord.Y + 1);
                Coordinate checkBottom      = new Coordinate(checkCoord.K, checkCoord.X    , checkCoord.Y + 2);

                // Keeps the footprint off the kingdom's edge rows and columns: with 1200 tiles per
                // kingdom in X, X must lie between 2 and 1197.
                if (0 < checkBottomLeft.X && checkBottomRight.X < tilesPerKingdomX - 1 && 
                    0 < checkCoord.Y && checkBottom.Y < tilesPerKingdomY - 1)
                {
                    // Neighbours are looked up through the map data, so they may lie in other
                    // blocks; when no block holds one the lookup returns null and the tile is
                    // rejected. GetReferenceAt follows a tile's reference, so CanTeleport judges
                    // the referenced tile.
                    TileData leftTile   = m_MapData.GetReferenceAt(checkBottomLeft);
                    TileData rightTile  = m_MapData.GetReferenceAt(checkBottomRight);
                    TileData bottomTile = m_MapData.GetReferenceAt(checkBottom);

                    if (leftTile != null && rightTile != null && bottomTile != null && 
                        CanTeleport(tileData, ignoreWonderArea) &&
                        CanTeleport(leftTile, ignoreWonderArea) && 
                        CanTeleport(rightTile, ignoreWonderArea) && 
                        CanTeleport(bottomTile, ignoreWonderArea))
                    {
                        WorldCoordinate targetWC = m_MapData.ConvertTileKXYToWorldCoordinate(tileData.Location);
                        float distSq = WorldCoordinate.DistanceSquared(worldCoords, targetWC);
                        if (distSq < minDistanceSquared)
                        {
                            nearTile = tileData;
                            minDistanceSquared = distSq;
                        }
                    }
                }
            }
        }

        return nearTile;
    }

    public void ResetToTerrain()
    {
        int tilesPerBlockX = (int)m_MapData.TilesPerBlock.x;
        int tilesPerBlockY = (int)m_MapData.TilesPerBlock.y;
        
        for (int i = 0; i < tilesPerBlockX; i++)
        {
            for (int j = 0; j < tilesPerBlockY; j++)
            {
                TileData tileData = m_Tiles[i, j];

                if (tileData != null)
                {
                    tileData.ForceResetToTerrain();
                }
            }
        }
    }
    #endregion

    #region PRIVATE
    private void UpdateTileUI(Rect viewport, TileData tile)
    {
        if (tile != null)
        {
            if (viewport.Contains(tile.Position, true))
            {
                tile.UpdateUI();
            }
        }
    }

    private void ShowOrHide(Rect viewport, TileData tile)
    {
        if (tile != null)
        {
            if (viewport.Contains(tile.Position, true))
            {
                tile.Show();
            }
            else
            {
                tile.Hide();
            }
        }
    }
    #endregion

    #region STATIC
    public static int CalculateBlockID(long tileX, long tileY, DynamicMapData mapData)
    {
        int blockXIndex = mapData.GetBlockXIndexByTileX((int)tileX);
        int blockYIndex = mapData.GetBlockYIndexByTileY((int)tileY);
        // Block IDs are 1-based and row-major: with 10 blocks per kingdom row, block indexes (3,
        // 2) give 10 * 2 + 3 + 1 = 24. Tile coordinates are narrowed to int before indexing.
        int blockID = (int)mapData.BlocksPerKingdom.x * blockYIndex + blockXIndex + 1;
        return blockID;
    }

    public static int CalculateBlockID(int tileX, int tileY, int tilesPerBlockX, int tilesPerBlockY, int blocksPerKingdomX)
    {
        // Same formula, with the block index found by integer division: tile (19, 29) with 8 by 8
        // blocks and 10 blocks per row gives indexes (2, 3) and ID 33.
        int blockXIndex = tileX / tilesPerBlockX;
        int blockYIndex = tileY / tilesPerBlockY;
        int blockID = blocksPerKingdomX * blockYIndex + blockXIndex + 1;
        return blockID;
    }

    /// <summary>
    /// Same snapping as Reset, usable without a block instance.
    /// </summary>
    public static Coordinate CalculateBlockOrigin(Coordinate location, DynamicMapData mapData)
    {
        int blockXIndex = mapData.GetBlockXIndexByTileX((int)location.X);
        int blockYIndex = mapData.GetBlockYIndexByTileY((int)location.Y);

        int tilesPerBlockX = (int)mapData.TilesPerBlock.x;
        int tilesPerBlockY = (int)mapData.TilesPerBlock.y;

        return new Coordinate() { K = location.K, X = blockXIndex * tilesPerBlockX, Y = blockYIndex * tilesPerBlockY };
    }
    #endregion

    #region LOAD
    private void LoadTerrain()
    {
        // Coordinate is a struct, so this copy keeps the origin at request time; OnTerrainLoaded
        // compares it with the origin when the asset arrives.
        var tempOrigin = m_Origin;
        AssetManager.Instance.LoadAsync(m_JsonFilePath, (o, ret) => { this.OnTerrainLoaded(m_JsonFilePath, o, ret, tempOrigin); }, null);
    }

    private void OnTerrainLoaded(string path, UnityEngine.Object o, bool ret, Coordinate requestOrigin)
    {
        // A failed load leaves the state Unloaded.
        if (!ret)
        {
            return;
        }

        // The block was reset to another origin while loading, so this data belongs to another
        // block and is dropped.
        if (!requestOrigin.Equals(m_Origin))
        {
            return;
        }

        this.ParseBinary(o);
        
        AssetManager.Instance.UnLoadAsset(path, null, null);

        // The static flag is set only after the tiles have been filled.
        m_State |= LoadState.StaticLoaded;
    }

    private void ParseBinary(UnityEngine.Object o)
    {
        var textAsset = o as TextAsset;
        byte[] bytes = textAsset.bytes;
        if (bytes == null)
        {
            D.warn(string.Format("{0} is null.", m_JsonFilePath));
            return;
        }

        using (var memoryStream = new MemoryStream(bytes))
        using (var binaryReader = new BinaryReader(memoryStream))
        {
            // The stream is read in sequence: a header of four Int32 values, one Int16 terrain
            // value per tile, then header.referenceCount reference records of four Int16 values
            // each.
            BlockHeader header = new BlockHeader();
            header.Read(binaryReader);

            int tilesPerBlockX = (int)m_MapData.TilesPerBlock.x;
            int tilesPerBlockY = (int)m_MapData.TilesPerBlock.y;
            for (int i = 0; i < tilesPerBlockX; i++)
            {
                for (int j = 0; j < tilesPerBlockY; j++)
                {
                    // Terrain values are stored only for real tiles, in the same x-outer, y-inner
                    // order InitBlock uses, so the file's sequence skips the null cells; an 8 by 8
                    // block carries 32 values, 64 bytes.
                    TileData tileData = m_Tiles[i, j];

                    if (tileData != null)
                    {
                        long terrain = binaryReader.ReadInt16();
                        tileData.UpdateTerrain(terrain);
                    }
                }
            }

            for (int i = 0; i < header.referenceCount; i++)
            {
                BlockReference reference = new BlockReference();
                reference.Read(binaryReader);

                // Reference x and y are absolute tile coordinates, converted to array indexes
                // through the origin.
                TileData tileData = GetTileAt(reference.x, reference.y);

                if (tileData != null)
                {
                    // DynamicMapData.GetReferenceAt treats a tile with both values other than -1
                    // as pointing at the tile stored here.
                    tileData.ReferenceX = reference.xRef;
                    tileData.ReferenceY = reference.yRef;
                }
                else
                {
                    D.error(string.Format("[BlockData]ParseBinary: wrong terrain reference data! JSON: {0} => x{1} y{2}", m_JsonFilePath, reference.x, reference.y));
                }
            }
        }
    }
    #endregion
}

/// <summary>
/// Fixed 16-byte header of four little-endian Int32 values, written in the same order Read expects
/// them.
/// </summary>
public struct BlockHeader
{
    public int terrainOffset;
    public int terrainCount;
    public int referenceOffset;
    public int referenceCount;

    public void Read(BinaryReader reader)
    {
        terrainOffset = reader.ReadInt32();
        terrainCount = reader.ReadInt32();
        referenceOffset = reader.ReadInt32();
        referenceCount = reader.ReadInt32();
    }

    public void Write(BinaryWriter writer)
    {
        writer.Write(terrainOffset);
        writer.Write(terrainCount);
        writer.Write(referenceOffset);
        writer.Write(referenceCount);
    }
}

/// <summary>
/// Eight-byte record tying the tile at (x, y) to the tile at (xRef, yRef), read and written in the
/// same field order.
/// </summary>
public struct BlockReference
{
    public short x;
    public short y;
    public short xRef;
    public short yRef;

    public void Read(BinaryReader reader)
    {
        x = reader.ReadInt16();
        y = reader.ReadInt16();
        xRef = reader.ReadInt16();
        yRef = reader.ReadInt16();
    }

    public void Write(BinaryWriter writer)
    {
        writer.Write(x);
        writer.Write(y);
        writer.Write(xRef);
        writer.Write(yRef);
    }
}
