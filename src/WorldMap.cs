/*
 * Builds the world-map scene from WorldMapData: one tile prefab per kingdom at its spiral cell,
 * path prefabs linking neighbouring tiles, and a background sized to the kingdom count. Init
 * subscribes InitWonderTiles to the data-finished event. When that event fires, old tiles are
 * destroyed, GenerateTiles rebuilds them and calls InitCamera to focus the player's kingdom, and
 * the background is rescaled. A tapped tile moves the camera and passes its kingdom id to
 * ServerRelocationManager.
 */
using UnityEngine;
using System.Collections.Generic;
using KingdomMap;

public class WorldMap : MonoBehaviour
{
    #region Field
    /// <summary>
    /// Tile art repeats every 3 grid cells; GenerateTiles uses this to fold each coordinate into
    /// -1, 0 or 1.
    /// </summary>
    private const int edge = 3;

    private const string pathpath = "Prefab/World/";
    private const string tilepath = "Prefab/World/WonderTile";
    private const string SIGNAL = "#";

    public Transform background;
    private TileCamera m_TileCamera;

    public float tilegap = 400;
    public float mapscale = 0.003f;
    public float ratioW = 80;
    public float ratioH = 40f;

    [HideInInspector]
    public List<WonderTile> tiles = new List<WonderTile>();
    /// <summary>
    /// Keyed by grid cell so GenerateTiles can find a neighbour that is already placed.
    /// Dictionary.Add allows each cell only once.
    /// </summary>
    public Dictionary<Vector2, WonderTile> tilescor = new Dictionary<Vector2, WonderTile>();
    public HashSet<string> linename = new HashSet<string>();
    #endregion

    #region Method
    /// <summary>
    /// Must run before WorldMapData finishes loading, because tiles are built only when
    /// onDataInitFinished fires. Detaching to the scene root makes mapscale the world scale: with
    /// 0.003, a tile gap of 400 becomes 1.2 world units.
    /// </summary>
    public void Init()
    {
        Vector3 a = new Vector3(mapscale, mapscale, mapscale);
        this.transform.parent = null;
        this.transform.localScale = a;

        WorldMapData.Instance.onDataInitFinished += InitWonderTiles;
    }

    public void Dispose()
    {
        WorldMapData.Instance.onDataInitFinished -= InitWonderTiles;
        WorldMapData.Instance.Dispose();
    }

    public void InitCamera()
    {
        if (UI.UIManager.inst != null && UI.UIManager.inst.tileCamera != null)
        {
            m_TileCamera = UI.UIManager.inst.tileCamera;

            if (m_TileCamera != null)
            {
                m_TileCamera.ActiveKingdomOnly = false;

                // radius is the half-diagonal of the background bounds, and the boundary is a
                // square of side 8 times radius centred on it. For example, extents (3,4,0) give
                // radius 5 and a 40 by 40 rect from center-20 to center+20.
                var bounds = background.GetComponent<Renderer>().bounds;
                float radius = bounds.extents.magnitude;
                m_TileCamera.Boundary = new Rect(new Vector2(bounds.center.x - radius * 4f, bounds.center.y - radius * 4f), new Vector2(radius * 8f, radius * 8f));
            }
        }

        // If the city sits in a pit world, the camera focuses on userData.world_id instead of the
        // city's kingdom.
        if (MapUtils.IsPitWorld(PlayerData.inst.playerCityData.cityLocation.K))
        {
            GotoK((int)PlayerData.inst.userData.world_id, false);
        }
        else
        {
            GotoK((int)PlayerData.inst.playerCityData.cityLocation.K, false);
        }
    }

    void OnDrawGizmos()
    {
        if (null != m_TileCamera)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(m_TileCamera.Boundary.min, m_TileCamera.Boundary.max);

            var renderer = background.GetComponent<Renderer>();
            var center = renderer.bounds.center;
            float radius = renderer.bounds.extents.magnitude;
            Gizmos.DrawWireSphere(center, radius);
        }
    }

    public void InitWonderTiles()
    {
        foreach (var tile in tiles)
        {
            Destroy(tile.gameObject);
        }
        tiles.Clear();
        tilescor.Clear();
        linename.Clear();

        GenerateTiles();
      
        // The background side grows with the square root of the kingdom count. With 16 kingdoms
        // and tilegap 400, scale is 4 times 100 = 400, which gives an 800 by 800 background and a
        // texture scale of (-5, -10).
        float scale = Mathf.Sqrt(WorldMapData.Instance.Wonderlist.Count);
        scale *= tilegap / 4;

        background.localScale = new Vector3(scale * 2, 1f, scale * 2);
        MeshRenderer mr = background.GetComponent<MeshRenderer>();
        mr.materials[0].mainTextureScale = new Vector2(-scale / ratioW, -scale / ratioH);
    }

    void GenerateTiles()
    {
        for (int i = 0; i < WorldMapData.Instance.Wonderlist.Count; i++)
        {
            var position = WorldMapData.Instance.WonderPosList[i];
            // C# % keeps the dividend's sign, so x mod 3 lies in -2..2 and is folded to -1..1. For
            // example, x = 2 gives -1, x = -2 gives 1 and x = 4 gives 1, so cell (2,-1) loads
            // "Prefab/World/WonderTile-1_-1".
            int px = (int)position.x % edge;
            if (px > 1) px -= 3;
            else if (px < -1) px += 3;
            int py = (int)position.y % edge;
            if (py > 1) py -= 3;
            else if (py < -1) py += 3;

            UnityEngine.Object Titleprefab = AssetManager.Instance.HandyLoad(tilepath + px + "_" + py, null);
            WonderTile newtile = (UnityEngine.Object.Instantiate(Titleprefab) as GameObject).GetComponent<WonderTile>();
            newtile.transform.parent = this.transform;
            newtile.gameObject.SetActive(true);

            // The local offset is the cell times tilegap, so (2,-1) lands at (800,-400) before the
            // map's own scale is applied.
            var v2 = position * tilegap;
            newtile.transform.localPosition = new Vector3(v2.x, v2.y);

            newtile.transform.localScale = Vector3.one;
            newtile.NormalIdInVector = new Vector2(px, py);
            newtile.Coord = position;

            UnityEngine.Object renderprefab = AssetManager.Instance.HandyLoad("Prefab/World/WonderTileRender", null);
            WonderTileRender render = (UnityEngine.Object.Instantiate(renderprefab) as GameObject).GetComponent<WonderTileRender>();
            WonderData data = WorldMapData.Instance.Wonderlist[i];
            render.seedData(data);
            GameObject render_root = Utils.FindChild(newtile.gameObject, "RenderRoot");
            render.transform.parent = render_root.transform;
            render.transform.localScale = Vector3.one;
            render.transform.localPosition = Vector3.back;
            render.onClicked += OnWonderTileClicked;

            if (tiles.Count > 0)
            {
                var dirCoord = newtile.Coord - tiles[tiles.Count - 1].Coord;
                string pathtilename;
                // Each tile after the first links back to the tile placed just before it. The tile
                // with the smaller x + y is named first, so a link gets the same prefab name
                // whichever way the spiral crossed it. The link is spawned under the new tile's
                // child named new + "+" + previous.
                if (dirCoord.x + dirCoord.y < 0)
                {
                    pathtilename = newtile.NormalIdInString + SIGNAL + tiles[tiles.Count - 1].NormalIdInString;
                }
                else
                {
                    pathtilename = tiles[tiles.Count - 1].NormalIdInString + SIGNAL + newtile.NormalIdInString;
                }
                string pathname = pathpath + pathtilename;
                string pathNodename = newtile.NormalIdInString + "+" + tiles[tiles.Count - 1].NormalIdInString;
                GameObject path = Utils.FindChild(newtile.gameObject, pathNodename);
                GeneratePath(pathname, path);

                // dirMap turns the last step clockwise, which points at the inner-ring neighbour.
                // Tile (1,1), reached from (0,1), looks at (1,0); that cell is already placed, so
                // it gets a second link.
                var dir = WorldMapData.Instance.dirMap[dirCoord];
                var gridPos = position + dir;
                if (tilescor.ContainsKey(gridPos))
                {
                    var dirCoord2 = newtile.Coord - gridPos;
                    string pathtilename2;
                    if (dirCoord2.x + dirCoord2.y < 0)
                    {
                        pathtilename2 = newtile.NormalIdInString + SIGNAL + tilescor[gridPos].NormalIdInString;
                    }
                    else
                    {
                        pathtilename2 = tilescor[gridPos].NormalIdInString + SIGNAL + newtile.NormalIdInString;
                    }
                    string pathname2 = pathpath + pathtilename2;
                    string pathNodename2 = newtile.NormalIdInString + "+" + tilescor[gridPos].NormalIdInString;
                    GameObject path2 = Utils.FindChild(newtile.gameObject, pathNodename2);
                    GeneratePath(pathname2, path2);
                }

            }

            tiles.Add(newtile);
            tilescor.Add(position, newtile);

        }

        InitCamera();

    }

    /// <summary>
    /// If the anchor child is missing or the prefab fails to load, that link is skipped.
    /// </summary>
    void GeneratePath(string pathname, GameObject pathroot)
    {
        if (null == pathroot)
        {
            return;
        }
        UnityEngine.Object Pathprefab = AssetManager.Instance.HandyLoad(pathname, null);
        if (null != Pathprefab)
        {
            PrefabManagerEx.Instance.Spawn(Pathprefab as GameObject, pathroot.transform);

        }
    }

    /// <summary>
    /// k is a 1-based position in tiles, not a lookup by kingdom id, so k = 1 focuses tiles[0].
    /// Nothing happens before InitCamera has found the camera, or when k is outside 1..tiles.Count.
    /// </summary>
    public void GotoK(int k, bool needsmooth = false)
    {

        if (m_TileCamera != null && k >= 1 && k <= tiles.Count)
        {
            var render_root = Utils.FindChild(tiles[k - 1].gameObject, "RenderRoot");
            m_TileCamera.SetTargetLookPosition(render_root.transform.position, needsmooth);
        }
    }

    private void OnTap(TapGesture gesture)
    {
        if (null == m_TileCamera || null == m_TileCamera.GetComponent<Camera>())
        {
            return;
        }
        var ray = m_TileCamera.GetComponent<Camera>().ScreenPointToRay(gesture.Position);
        RaycastHit hitInfo;
        // Only colliders on the tile layer are hit; the mask 1 << layer sets that layer's bit, so
        // layer 8 gives 256.
        if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, 1 << GameEngine.Instance.TileLayer))
        {
            var wonderTile = hitInfo.collider.transform.GetComponent<WonderTileRender>();
            if (wonderTile != null)
            {
                wonderTile.OnClicked();
            }
            return;
        }
    }

    public void OnWonderTileClicked(long kid)
    {
        GotoK((int)kid, true);
        ServerRelocationManager.Instance.GoToOtherKingdom(kid);
    }
    #endregion
}
