using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the map blocks around the camera centre loaded: the centre block and its eight
/// neighbours (which may lie in neighbouring kingdoms). New blocks load their terrain at once and
/// ask the server for their live tiles with "Map:enterKingdomBlock"; the tiles arrive through the
/// "kingdom_map" data section (MapUtils.SetKingdomMap) before the request's callback, which marks
/// the blocks loaded and raises OnEnterKingdomBlock. Blocks are pooled and reused.
/// </summary>
public class BlockAgent
{
    public Action OnRequestKingdomBlock;
    public Action OnEnterKingdomBlock;

    private readonly DynamicMapData m_MapData;
    private readonly List<BlockData> m_Blocks = new List<BlockData>();
    private readonly Stack<BlockData> m_FreeBlocks = new Stack<BlockData>();

    private Rect m_Viewport;
    private bool m_HasViewport;
    private bool m_HasCenter;
    private Coordinate m_CenterBlock;
    /// <summary>
    /// Bumped on Dispose, so a server answer for blocks that are gone is ignored.
    /// </summary>
    private int m_Generation;
    private int m_PendingRequests;

    public BlockAgent(DynamicMapData mapData)
    {
        m_MapData = mapData;
    }

    /// <summary>
    /// True once every kept block has both its terrain and its live tiles.
    /// </summary>
    public bool IsLoaded
    {
        get
        {
            if (m_Blocks.Count == 0)
            {
                return false;
            }
            for (int i = 0; i < m_Blocks.Count; i++)
            {
                if (!m_Blocks[i].IsLoaded)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public bool IsRequesting
    {
        get { return m_PendingRequests > 0; }
    }

    public void UpdateCenter(WorldCoordinate center)
    {
        if (!IsMapReady())
        {
            return;
        }

        Coordinate centerKXY = m_MapData.ConvertWorldCoordinateToKXY(center);
        Coordinate centerBlock = BlockData.CalculateBlockOrigin(centerKXY, m_MapData);
        if (m_HasCenter && centerBlock.Equals(m_CenterBlock))
        {
            return;
        }

        // The neighbours are found in pixel space, one block size away from the centre block, so a
        // neighbour past the kingdom edge lands in the next kingdom.
        Vector3 centerPixel = m_MapData.ConvertTileKXYToPixelPosition(centerBlock);
        centerPixel.x += 0.5f * m_MapData.PixelsPerBlock.x;
        centerPixel.y -= 0.5f * m_MapData.PixelsPerBlock.y;

        List<Coordinate> wanted = new List<Coordinate>(9);
        for (int dy = -1; dy <= 1; dy++)
        {
            for (int dx = -1; dx <= 1; dx++)
            {
                Vector3 pixel = new Vector3(centerPixel.x + dx * m_MapData.PixelsPerBlock.x, centerPixel.y - dy * m_MapData.PixelsPerBlock.y, 0f);
                Coordinate kxy = m_MapData.ConvertPixelPositionToTileKXY(pixel);
                if (!m_MapData.IsKingdomActive(kxy.K) || !IsInsideKingdom(kxy))
                {
                    continue;
                }
                Coordinate origin = BlockData.CalculateBlockOrigin(kxy, m_MapData);
                if (!wanted.Contains(origin))
                {
                    wanted.Add(origin);
                }
            }
        }

        // Blocks no longer wanted go back to the pool.
        for (int i = m_Blocks.Count - 1; i >= 0; i--)
        {
            if (!wanted.Contains(m_Blocks[i].Origin))
            {
                m_Blocks[i].Dispose();
                m_FreeBlocks.Push(m_Blocks[i]);
                m_Blocks.RemoveAt(i);
            }
        }

        bool added = false;
        for (int i = 0; i < wanted.Count; i++)
        {
            if (FindBlock(wanted[i]) != null)
            {
                continue;
            }
            BlockData block = m_FreeBlocks.Count > 0 ? m_FreeBlocks.Pop() : new BlockData();
            block.Reset(wanted[i], m_MapData);
            if (m_HasViewport)
            {
                block.UpdateViewport(m_Viewport);
            }
            block.BeginLoading();
            m_Blocks.Add(block);
            added = true;
        }

        m_CenterBlock = centerBlock;
        m_HasCenter = true;

        if (added || !IsLoaded)
        {
            RequestBlocks(centerKXY);
        }
    }

    public bool NeedRequestEnterKingdom(WorldCoordinate worldCoords)
    {
        if (!IsMapReady())
        {
            return true;
        }
        Coordinate location = m_MapData.ConvertWorldCoordinateToKXY(worldCoords);
        BlockData block = GetBlockAt(location.K, location.X, location.Y);
        return block == null || !block.IsLoaded;
    }

    public void UpdateViewport(Rect viewport)
    {
        m_Viewport = viewport;
        m_HasViewport = true;
        for (int i = 0; i < m_Blocks.Count; i++)
        {
            m_Blocks[i].UpdateViewport(viewport);
        }
    }

    public void CullAndShow(Transform transform)
    {
        for (int i = 0; i < m_Blocks.Count; i++)
        {
            m_Blocks[i].CullAndShow(transform);
        }
    }

    public void UpdateUI()
    {
        for (int i = 0; i < m_Blocks.Count; i++)
        {
            if (m_Blocks[i].CanShow)
            {
                m_Blocks[i].UpdateUI();
            }
        }
    }

    /// <summary>
    /// Logs the id, origin and load state of every kept block.
    /// </summary>
    public void DrawBlockID()
    {
        for (int i = 0; i < m_Blocks.Count; i++)
        {
            BlockData block = m_Blocks[i];
            D.Log("[BlockAgent] block {0} at {1} loaded={2}", block.BlockID, block.Origin, block.IsLoaded);
        }
    }

    public BlockData GetBlockAt(long k, long x, long y)
    {
        for (int i = 0; i < m_Blocks.Count; i++)
        {
            if (m_Blocks[i].ContainsPoint(k, x, y))
            {
                return m_Blocks[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The kept block with that id, preferring the kingdom at the centre.
    /// </summary>
    public BlockData GetBlockByID(int blockID)
    {
        BlockData found = null;
        for (int i = 0; i < m_Blocks.Count; i++)
        {
            if (m_Blocks[i].BlockID == blockID)
            {
                if (m_HasCenter && m_Blocks[i].KingdomID == m_CenterBlock.K)
                {
                    return m_Blocks[i];
                }
                if (found == null)
                {
                    found = m_Blocks[i];
                }
            }
        }
        return found;
    }

    public TileData GetNearEmptyTileForCity(Coordinate location, bool ignoreWonderArea)
    {
        return FindNearest(location, block => block.GetNearEmptyTileForCity(location, ignoreWonderArea));
    }

    public TileData GetSingleNearFarmOrSwamill(Coordinate location)
    {
        return FindNearest(location, block => block.GetSingleNearFarmOrSwamill(location));
    }

    public TileData GetSingleNearMonster(Coordinate location)
    {
        return FindNearest(location, block => block.GetSingleNearMonster(location));
    }

    /// <summary>
    /// Gives every block back to the pool. With leave false the pool is dropped too, as on a
    /// restart; either way the next UpdateCenter loads and requests afresh.
    /// </summary>
    public void Dispose(bool leave)
    {
        for (int i = 0; i < m_Blocks.Count; i++)
        {
            if (m_MapData.TilesPerBlock.x > 0 && m_MapData.TilesPerBlock.y > 0)
            {
                m_Blocks[i].Dispose();
            }
            m_FreeBlocks.Push(m_Blocks[i]);
        }
        m_Blocks.Clear();
        if (!leave)
        {
            m_FreeBlocks.Clear();
        }
        m_HasCenter = false;
        m_PendingRequests = 0;
        m_Generation++;
    }

    private TileData FindNearest(Coordinate location, Func<BlockData, TileData> search)
    {
        WorldCoordinate from = m_MapData.ConvertTileKXYToWorldCoordinate(location);
        TileData best = null;
        int bestDistance = int.MaxValue;
        for (int i = 0; i < m_Blocks.Count; i++)
        {
            BlockData block = m_Blocks[i];
            if (block.KingdomID != location.K || !block.CanShow)
            {
                continue;
            }
            TileData tile = search(block);
            if (tile == null)
            {
                continue;
            }
            int distance = WorldCoordinate.DistanceSquared(from, m_MapData.ConvertTileKXYToWorldCoordinate(tile.Location));
            if (distance < bestDistance)
            {
                best = tile;
                bestDistance = distance;
            }
        }
        return best;
    }

    private void RequestBlocks(Coordinate center)
    {
        int generation = m_Generation;
        m_PendingRequests++;
        if (OnRequestKingdomBlock != null)
        {
            OnRequestKingdomBlock();
        }
        Utils.RefreshBlock(center, (ret, data) =>
        {
            if (generation != m_Generation)
            {
                return;
            }
            m_PendingRequests = Math.Max(0, m_PendingRequests - 1);
            if (ret)
            {
                for (int i = 0; i < m_Blocks.Count; i++)
                {
                    m_Blocks[i].EndLoading();
                }
            }
            if (OnEnterKingdomBlock != null)
            {
                OnEnterKingdomBlock();
            }
        });
    }

    private BlockData FindBlock(Coordinate origin)
    {
        for (int i = 0; i < m_Blocks.Count; i++)
        {
            if (m_Blocks[i].Origin.Equals(origin))
            {
                return m_Blocks[i];
            }
        }
        return null;
    }

    private bool IsInsideKingdom(Coordinate location)
    {
        return location.X >= 0 && location.Y >= 0 && location.X < m_MapData.TilesPerKingdom.x && location.Y < m_MapData.TilesPerKingdom.y;
    }

    private bool IsMapReady()
    {
        return m_MapData.TilesPerBlock.x > 0 && m_MapData.TilesPerBlock.y > 0 && m_MapData.PixelsPerKingdom.x > 0 && m_MapData.PixelsPerKingdom.y > 0;
    }
}
