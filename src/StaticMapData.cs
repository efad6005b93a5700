/*
 * Holds the layout of a kingdom-partitioned diamond tile map and converts positions between Unity
 * world space, map pixels, WorldCoordinate grid cells and kingdom-relative (K, X, Y) Coordinates.
 * LoadTileSet must run before the conversions, because it reads the tileset JSON and derives
 * block, kingdom and world sizes, m_KingdomOffset and the Tileset entries. A Unity position is
 * divided by tileMapScale to get pixels, pixels are rounded to the nearest diamond cell, and a
 * cell is mapped to a kingdom through its HelixArrayCalaculater index plus the kingdom offset.
 * ActiveKingdoms is not filled here; the lookups query it by ID or by kingdom grid location.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public class StaticMapData
{
    /// <summary>
    /// Set by LoadTileSet and passed to each TileDefinition.UpdatePrefab.
    /// </summary>
    public string PrefabPath = string.Empty;
    /// <summary>
    /// Keeps -1 unless the tileset config has a non-null BLANK_TILE entry; a later load without
    /// that entry leaves the previous value.
    /// </summary>
    public int BlankID = -1;
    public Vector2 WorldSize = new Vector2(4, 4);
    public Rect WorldDimension = new Rect();
    public Vector2 BlocksPerKingdom = new Vector2();
    public Vector2 TilesPerBlock = new Vector2();
    public Vector2 PixelsPerTile = new Vector2(300, 150);
    /// <summary>
    /// Pixel-to-coordinate rounding divides by half of PixelsPerTile while the reverse multiplies
    /// by this field, so the two round-trip only while this stays half of PixelsPerTile.
    /// </summary>
    public Vector2 PixelsPerQuarterTile = new Vector2(150, 75);
    public Vector2 PixelsPerBlock = new Vector2();
    public Vector2 PixelsPerKingdom = new Vector2();
    /// <summary>
    /// Overwritten by LoadTileSet from the block and chunk counts.
    /// </summary>
    public Vector2 TilesPerKingdom = new Vector2(1280, 2560);
    public Vector2 TilesPerWorld = new Vector2();
    public Dictionary<long, TileDefinition> Tileset = new Dictionary<long, TileDefinition>();
    public Dictionary<int, string> DefaultAssets = new Dictionary<int, string>();
    public Dictionary<long, ActiveKingdom> ActiveKingdoms = new Dictionary<long, ActiveKingdom>();

    long m_KingdomCount;
    /// <summary>
    /// Added to a helix index to get a kingdom ID and subtracted to get back, so IDs start at this
    /// offset instead of zero.
    /// </summary>
    int m_KingdomOffset;
    public long KingdomCount { get { return m_KingdomCount; } }
    
    /// <summary>
    /// Builds a fresh dictionary; keys that don't parse as integers are skipped, and two keys
    /// parsing to the same number, such as "1" and "01", make Add throw.
    /// </summary>
    public void LoadDefault(string DefaultFileName)
    {
        DefaultAssets = new Dictionary<int, string>();

        TextAsset originalConfigFile = AssetManager.Instance.HandyLoad(DefaultFileName, typeof(TextAsset)) as TextAsset;

        Dictionary<string, string> assetDictionary = JsonReader.Deserialize<Dictionary<string, string>>(originalConfigFile.text);

        foreach (KeyValuePair<string, string> pair in assetDictionary)
        {
            int defaultIndex = 0;
            if (int.TryParse(pair.Key, out defaultIndex))
            {
                DefaultAssets.Add(defaultIndex, pair.Value);
            }
        }
    }

    /// <summary>
    /// Tileset is cleared first, but the early returns on a null text or table leave it empty while
    /// PrefabPath, count and offset are already updated.
    /// </summary>
    public void LoadTileSet(string TilesetFileName, string prefabPath, long kingdomCount, int kingdomOffset = 0)
    {
        Tileset.Clear();
        PrefabPath = prefabPath;
        m_KingdomCount = kingdomCount;
        m_KingdomOffset = kingdomOffset;

        TextAsset originalConfigFile = AssetManager.Instance.HandyLoad(TilesetFileName, typeof(TextAsset)) as TextAsset;

        string json = originalConfigFile.text;

        if (json == null) return;

        Hashtable ETable = Utils.Json2Object(json, true) as Hashtable;

        if (ETable == null) return;

		if ((ETable.ContainsKey("BLANK_TILE") == true) &&
		    (ETable["BLANK_TILE"] != null))
		{
			DB.DatabaseTools.UpdateData( ETable["BLANK_TILE"].ToString(), ref BlankID);
		}

        Hashtable TableTIL = ETable["TILES"] as Hashtable;
        Hashtable TableChunk = ETable["CHUNKS"] as Hashtable;

        BlocksPerKingdom = new Vector2(Utils.TryParseLong(TableChunk, "CHUNKS_X"), Utils.TryParseLong(TableChunk, "CHUNKS_Y"));
        TilesPerBlock = new Vector2(Utils.TryParseLong(TableTIL, "TILES_X"), Utils.TryParseLong(TableTIL, "TILES_Y"));
        // Each tile of a block is counted at quarter-tile size: with TILES_X = 16 and TILES_Y =
        // 32, a block is (16*150, 32*75) = (2400, 2400) pixels.
        PixelsPerBlock = new Vector2((TilesPerBlock.x * PixelsPerQuarterTile.x), (TilesPerBlock.y * PixelsPerQuarterTile.y));
        PixelsPerKingdom = new Vector2(PixelsPerBlock.x * BlocksPerKingdom.x, PixelsPerBlock.y * BlocksPerKingdom.y);
        TilesPerKingdom = new Vector2(TilesPerBlock.x * BlocksPerKingdom.x, TilesPerBlock.y * BlocksPerKingdom.y);

        ArrayList TilesetTable = ETable["TILESET"] as ArrayList;
        // A repeated ID in TILESET makes Dictionary.Add throw.
        for (int i = 0; i < TilesetTable.Count; i++)
        {
            Hashtable Ta = TilesetTable[i] as Hashtable;
            string prefabName = Ta["PREFAB"] as string;
            long ID = Utils.TryParseLong(Ta, "ID");
            TileType type = (TileType)Utils.TryParseLong(Ta, "TILE_TYPE");

            TileDefinition tileDef = new TileDefinition();
            tileDef.ID = ID;
            tileDef.PrefabName = prefabName;
            tileDef.TileType = type;
            tileDef.UpdatePrefab(prefabPath);

            Tileset.Add(ID, tileDef);
        }

        // The number of kingdoms is counted from the offset: a count of 10 with offset 2 sizes the
        // world for helix index 8.
        WorldDimension = CalculateWorldSize((int)kingdomCount - kingdomOffset);
        WorldSize = new Vector2(WorldDimension.width, WorldDimension.height);
        TilesPerWorld = new Vector2(TilesPerKingdom.x * WorldSize.x, TilesPerKingdom.y * WorldSize.y);
    }

    /// <summary>
    /// Scales pixels to quarter-tile units, picks the unit square by flooring x and ceiling y, then
    /// splits it along a diagonal to find the nearest cell corner; coordinate Y is the negated row,
    /// so it grows as pixel y falls. Example: pixel (100, 30) gives x 0.667, y 0.4, square (0, 1)
    /// with mixed parity; 0.4 exceeds -0.667 + 1, so the result is (1, -1).
    /// </summary>
    public WorldCoordinate ConvertPixelPositionToWorldCoordinate(UnityEngine.Vector2 pixelPosition)
    {
        float x = 2 * pixelPosition.x / PixelsPerTile.x;
        float y = 2 * pixelPosition.y / PixelsPerTile.y;

        int flooredX = Mathf.FloorToInt(x);
        int ceiledY = Mathf.CeilToInt(y);

        //if x and y have different parity, y is odd if x is even and y is even if x is odd
        if (((flooredX & 1) ^ (ceiledY & 1)) == 1)
        {
            //primary diagonal
            float primaryCrossProduct = (ceiledY + flooredX);
            // Above the line x + y = flooredX + ceiledY the point is nearer the corner (flooredX +
            // 1, ceiledY).
            if (y > (-x + primaryCrossProduct)) return new WorldCoordinate(flooredX + 1, -ceiledY);

            return new WorldCoordinate(flooredX, 1 - ceiledY);
        }

        //secondary diagonal
        float secondaryCrossProduct = (ceiledY - (flooredX + 1));
        // The line y = x + ceiledY - flooredX - 1 runs from (flooredX, ceiledY - 1) to (flooredX +
        // 1, ceiledY); above it lies corner (flooredX, ceiledY).
        if (y > (x + secondaryCrossProduct)) return new WorldCoordinate(flooredX, -ceiledY);

        return new WorldCoordinate(flooredX + 1, 1 - ceiledY);
    }

    public WorldCoordinate ConvertWorldPositionToWorldCoordinate(UnityEngine.Vector3 point)
    {
        // Inverse of ConvertWorldCoordinateToWorldPosition: Unity units divided by tileMapScale
        // give map pixels.
        float mapScale = 1 / GameEngine.Instance.tileMapScale;
        point = mapScale * point;
        return ConvertPixelPositionToWorldCoordinate(new UnityEngine.Vector2(point.x, point.y));
    }

    public Coordinate ConvertPixelPositionToTileKXY(UnityEngine.Vector3 pixelPosition)
    {
        ///NOTE: need to use the map's virtual coordinates here, with origin at the MAP image's upper left corner
        WorldCoordinate worldCoordinate = ConvertPixelPositionToWorldCoordinate(pixelPosition);
        // The Vector3 is passed as a Vector2, so z is dropped.
        return ConvertWorldCoordinateToKXY(worldCoordinate);
    }

    /// <summary>
    /// Finds the kingdom cell holding the coordinate, turns it into an ID through the helix index
    /// plus offset, and makes X and Y relative to that kingdom's origin cell.
    /// </summary>
    public Coordinate ConvertWorldCoordinateToKXY(WorldCoordinate worldCoords)
    {
        WorldCoordinate kingdomCoordinate = CalculateKingdomCoordinate(worldCoords);
        int kingdomK = HelixArrayCalaculater.GetIndex(kingdomCoordinate.X, kingdomCoordinate.Y);
        WorldCoordinate kingdomOrigin = CalculateKingdomOriginWorldCoordinate(kingdomCoordinate.X, kingdomCoordinate.Y);
        int coordinateX = worldCoords.X - kingdomOrigin.X;
        int coordinateY = worldCoords.Y - kingdomOrigin.Y;
        return new Coordinate(kingdomK + m_KingdomOffset, coordinateX, coordinateY);
    }

    public WorldCoordinate CalculateKingdomOriginWorldCoordinate(int kingdomX, int kingdomY)
    {
        Vector2 pixelOrigin = CalculateKingdomPixelOrigin(kingdomX, kingdomY);
        // The origin goes through the same diamond rounding, so it is a grid cell comparable with
        // other WorldCoordinates.
        return ConvertPixelPositionToWorldCoordinate(pixelOrigin);
    }

    public Vector2 CalculateKingdomPixelOrigin(int kingdomX, int kingdomY)
    {
        return new Vector2(kingdomX * PixelsPerKingdom.x, kingdomY * PixelsPerKingdom.y);
    }

    public WorldCoordinate CalculateKingdomCoordinate(WorldCoordinate worldCoords)
    {
        Vector3 pixelPosition = ConvertWorldCoordinateToPixelPosition(worldCoords);
        return CalculateKingdomCoordinate(pixelPosition);
    }

    /// <summary>
    /// Kingdom X is floored and Y ceiled because pixel y goes negative downward: with a kingdom
    /// height of 2400, pixel y -100 gives ceil(-0.04) = 0, so row 0 spans (-2400, 0] with its
    /// origin on its top edge.
    /// </summary>
    public WorldCoordinate CalculateKingdomCoordinate(Vector3 pixelPosition)
    {
        float x = (pixelPosition.x / PixelsPerKingdom.x);
        float y = (pixelPosition.y / PixelsPerKingdom.y); 

        return new WorldCoordinate(Mathf.FloorToInt(x), Mathf.CeilToInt(y));
    }

    public Vector3 ConvertWorldCoordinateToPixelPosition(WorldCoordinate worldCoords)
    {
        float x = PixelsPerQuarterTile.x * (worldCoords.X);
        float y = -PixelsPerQuarterTile.y * (worldCoords.Y);
        return new Vector3(x, y, 0);
    }

    public Vector3 ConvertWorldCoordinateToWorldPosition(WorldCoordinate worldCoords)
    {
        // Falls back to 0.01 when no GameEngine instance exists.
        float mapScale = 0.01f;
        if (GameEngine.Instance != null)
            mapScale = GameEngine.Instance.tileMapScale;

        Vector3 pixelPosition = ConvertWorldCoordinateToPixelPosition(worldCoords);

        return pixelPosition * mapScale;
    }

    public WorldCoordinate ConvertTileKXYToWorldCoordinate(Coordinate KXY)
    {
        Vector3 pixelPosition = ConvertTileKXYToPixelPosition(KXY);
        return ConvertPixelPositionToWorldCoordinate(pixelPosition);
    }

    public Coordinate ConvertWorldPositionToTileKXY(UnityEngine.Vector3 point)
    {
        float mapScale = 1 / GameEngine.Instance.tileMapScale;
        point = mapScale * point;
        return ConvertPixelPositionToTileKXY(new UnityEngine.Vector2(point.x, point.y));
    }

    public Vector3 ConvertTileKXYToPixelPosition(Coordinate coordinate)
    {
        // Removing the offset restores the helix index that ConvertWorldCoordinateToKXY produced,
        // so this is its inverse through pixels.
        WorldCoordinate kingdomCoords = HelixArrayCalaculater.GetCoordinate((int)(coordinate.K - m_KingdomOffset));
        Vector2 kingdomOrigin = CalculateKingdomPixelOrigin(kingdomCoords.X, kingdomCoords.Y);
        float pixelX = kingdomOrigin.x + (PixelsPerQuarterTile.x * coordinate.X);
        // Subtracted because coordinate Y grows downward while pixel y grows upward.
        float pixelY = kingdomOrigin.y - (PixelsPerQuarterTile.y * coordinate.Y);
        return new Vector3(pixelX, pixelY, 0);
    }

    public Vector3 ConvertTileKXYToWorldPosition(Coordinate coordinate)
    {
        float mapScale;
        if (GameEngine.Instance != null)
            mapScale = GameEngine.Instance.tileMapScale;
        else
            mapScale = 0.01f;

        Vector3 pixelPosition = ConvertTileKXYToPixelPosition(coordinate);
        return pixelPosition * mapScale;
    }

    public int GetBlockXIndexByTileX(int tileX)
    {
        // Integer division truncates toward zero, and a zero TilesPerBlock, as before LoadTileSet,
        // throws DivideByZeroException.
        return tileX / (int)TilesPerBlock.x;
    }

    public int GetBlockYIndexByTileY(int tileY)
    {
        return tileY / (int)TilesPerBlock.y;
    }

    public ActiveKingdom FindKingdomByID(long worldID)
    {
        ActiveKingdom activeKingdom = null;
        // Returns null when the ID is absent.
        ActiveKingdoms.TryGetValue(worldID, out activeKingdom);
        return activeKingdom;
    }

    public ActiveKingdom FindKingdomByLocation(int kingdomX, int kingdomY)
    {
        int worldID = HelixArrayCalaculater.GetIndex(kingdomX, kingdomY);
        worldID += m_KingdomOffset;
        ActiveKingdom activeKingdom = FindKingdomByID(worldID);
        return activeKingdom;
    }

    public bool IsKingdomActive(long worldID)
    {
        // IDs from 0 through m_KingdomCount inclusive pass the range check; only those then need
        // an ActiveKingdoms entry.
        if (worldID < 0 || worldID > m_KingdomCount) return false;
        ActiveKingdom activeKingdom = FindKingdomByID(worldID);
        return (activeKingdom != null);
    }

    public bool IsKingdomActiveAt(UnityEngine.Vector3 worldPos)
    {
        float mapScale = 1 / GameEngine.Instance.tileMapScale;
        UnityEngine.Vector3 mapPos = mapScale * worldPos;
        // Same kingdom lookup as ConvertWorldCoordinateToKXY, starting from Unity units scaled to
        // pixels.
        WorldCoordinate kingdomCoord = CalculateKingdomCoordinate(mapPos);
        int worldID = HelixArrayCalaculater.GetIndex(kingdomCoord.X, kingdomCoord.Y);
        worldID += m_KingdomOffset;
        bool state = IsKingdomActive(worldID);
        return state;
    }

    public bool IsKingdomActiveAt(WorldCoordinate worldLocation)
    {
        WorldCoordinate kingdomCoords = CalculateKingdomCoordinate(worldLocation);
        int worldID = HelixArrayCalaculater.GetIndex(kingdomCoords.X, kingdomCoords.Y);
        worldID += m_KingdomOffset;
        bool state = IsKingdomActive(worldID);
        return state;
    }

    // given the maximum kingdom ID, calculate the minimum world dimensions that will encompass all kingdoms
    static Rect CalculateWorldSize(int maxID)
    {
        // Zero or negative counts give an empty Rect.
        if (maxID < 1) return new Rect();

        // Bounds come from the helix corners of the outermost loop and the one inside it, as only
        // corners can be extreme coordinates.
        int loopIndex = HelixArrayCalaculater.GetLoopIndex(maxID);
        List<int> corners = new List<int>();

        // add  maximum ID as a corner
        corners.Add(maxID);

        // get the corners for the prior relative and absolute loop indicies
        GetCorners(loopIndex - 1, maxID, corners);
        GetCorners(loopIndex, maxID, corners);

        //find min and max coordinates in the corners list
        int minCoordinateX = int.MaxValue;
        int minCoordinateY = int.MaxValue;
        int maxCoordinateX = int.MinValue;
        int maxCoordinateY = int.MinValue;

        // Scans every collected corner for the coordinate extremes.
        for (int loopCount = 0; loopCount < corners.Count; loopCount++)
        {
            WorldCoordinate coord = HelixArrayCalaculater.GetCoordinate(corners[loopCount]);
            int x = coord.X;
            int y = coord.Y;

            if (x < minCoordinateX) minCoordinateX = x;
            if (x > maxCoordinateX) maxCoordinateX = x;

            if (y < minCoordinateY) minCoordinateY = y;
            if (y > maxCoordinateY) maxCoordinateY = y;
        }

        //*NOTE:  converting an inclusive value range to exclusive by adding 1 or subtracting 1
        return new Rect()
        {
            xMin = minCoordinateX,
            xMax = maxCoordinateX + 1,
            yMin = minCoordinateY - 1,
            yMax = maxCoordinateY
        };
    }

    // add the cornesr for a particular loop index, while not exceeding the max id
    static void GetCorners(int loopIndex, int maxID, List<int> corners)
    {
        // Negative loops contribute nothing, which covers loopIndex - 1 when maxID sits on loop 0.
        if (loopIndex < 0)
            return;

        // for the first loop index, there is no usable corners to check
        if (loopIndex == 0)
        {
            // add the inital corner if it's less then the max id
            if (1 < maxID)
                corners.Add(1);
            return;
        }

        int edgeCount = HelixArrayCalaculater.GetEdgeCount(loopIndex);
        // The loop's last ID is edgeCount squared and each earlier corner is edgeCount - 1 before
        // it: edgeCount 3 gives corners 9, 7, 5 and 3.
        int corner1 = edgeCount * edgeCount;
        int corner2 = corner1 - (edgeCount - 1);
        int corner3 = corner2 - (edgeCount - 1);
        int corner4 = corner3 - (edgeCount - 1);

        // only add the corners that are less then the max ID
        if (corner1 < maxID)
            corners.Add(corner1);

        if (corner2 < maxID)
            corners.Add(corner2);

        if (corner3 < maxID)
            corners.Add(corner3);

        if (corner4 < maxID)
            corners.Add(corner4);
    }
}
