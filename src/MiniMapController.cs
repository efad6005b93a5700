/*
 * Draws one kingdom cell of the minimap. Reset binds the cell to a kingdom position and places it
 * at Inner times that position, then Deactivate hides the overlays and destroys the plotted
 * markers. Activate shows the cell as own or foreign and plots the location marker and the flags.
 * Flags are cloned from MiniMapSystem templates, parented under the control group that shows or
 * hides them, tagged with their tile through MiniMapLandMark, and kept in m_LandMarkList until the
 * next Deactivate. The arrow handlers ask MiniMapSystem to switch to the neighboring kingdom, and
 * ConvertKXYToWorldPoint maps tiles to minimap world space.
 */
using UnityEngine;
using System.Collections.Generic;
using NGUI.AssetMgrExtention;
using NGUI.DynamicAssetMgr;
using NGUI.GameRes;
using UI;

/// <summary>
/// Selects the template that PlotFlag clones and the parent group the clone goes under.
/// </summary>
public enum MiniMapFlag
{
    Yourself,
    Member,
    Leader,
    Fortress,
    Enemy,
    EnemyFortress
}

public class MiniMapController : MonoBehaviour
{
    public GameObject MyWorld;
    public GameObject TheirWorld;
    public GameObject OtherWorld;
    public GameObject Border;
    public GameObject Location;
    public GameObject ResourceControl;
    public GameObject AllianceControl;
    public GameObject ArrowControl;
    public GameObject AllianceWarControl;
    public TextMesh[] Resources;
    public GameObject ArrowRight;
    public GameObject ArrowLeft;
    public GameObject ArrowBottom;
    public GameObject ArrowTop;

    public TextMesh RightLabel;
    public TextMesh LeftLabel;
    public TextMesh BottomLabel;
    public TextMesh TopLabel;

    public UISpriteMesh RightSprite;
    public UISpriteMesh LeftSprite;
    public UISpriteMesh BottomSprite;
    public UISpriteMesh TopSprite;

    public GameObject shadowObject;

    /// <summary>
    /// The top-left corner of this kingdom in world space, equal to Inner times the kingdom
    /// position.
    /// </summary>
    private Vector2 m_Origin;
    private int m_KingdomX;
    private int m_KingdomY;
    /// <summary>
    /// Set by Reset. PlotFlag reads its WorldID, so Reset must run before any flag is plotted.
    /// </summary>
    private ActiveKingdom m_ActiveKingdom;

    /// <summary>
    /// Every marker plotted by PlotFlag, including alliance-war ones, so Deactivate can destroy all
    /// of them.
    /// </summary>
    private List<GameObject> m_LandMarkList = new List<GameObject>();


    void Start()
    {
        // Labels each resource level from 1 upward using the localized format string.
        for (int i = 0; i < Resources.Length; ++i)
        {
            Resources[i].text = string.Format(Utils.XLAT("kingdom_map_resource_lv"), i + 1);
        }
    }

    public void Reset(int kingdomX, int kingdomY)
    {
        m_KingdomX = kingdomX;
        m_KingdomY = kingdomY;

        m_ActiveKingdom = PVPMapData.MapData.FindKingdomByLocation(kingdomX, kingdomY);

        // Kingdom (2, 3) with an Inner of (100, 100) lands at (200, 300). Tiles then extend right
        // and down from this point.
        m_Origin = new Vector2(MiniMapSystem.Inner.x * kingdomX, MiniMapSystem.Inner.y * kingdomY);
        transform.localPosition = new Vector3(m_Origin.x, m_Origin.y, 0);
        Deactivate();
    }

    public Vector2 Origin
    {
        get
        {
            return m_Origin;
        }
    }

    /// <summary>
    /// Returns the cell to its plain state: only OtherWorld is shown, and every plotted marker is
    /// removed.
    /// </summary>
    public void Deactivate()
    {
        MyWorld.SetActive(false);
        TheirWorld.SetActive(false);
        OtherWorld.SetActive(true);
        Border.SetActive(false);
        Location.SetActive(false);
        ResourceControl.SetActive(false);
        AllianceControl.SetActive(false);
        ArrowControl.SetActive(false);

        for (int i = 0; i < m_LandMarkList.Count; ++i)
        {
            GameObject go = m_LandMarkList[i];
            // Alliance-war clones may already have been destroyed by ClearAllianceWarEnemy; a
            // destroyed Unity object tests false, so it is skipped here.
            if (go)
            {
                // Destroy takes effect later in the frame, so the object is detached first so that
                // it stops counting as a child of this cell right away.
                go.transform.parent = null;
                Destroy(go);
            }
        }
        m_LandMarkList.Clear();

    }

    /// <summary>
    /// Has no effect unless the given kingdom is the one this cell was reset to.
    /// </summary>
    public void MarkMyKingdom(ActiveKingdom myKingdom)
    {
        if (myKingdom != null && myKingdom.KingdomX == m_KingdomX && myKingdom.KingdomY == m_KingdomY)
        {
            MyWorld.SetActive(true);
            OtherWorld.SetActive(false);
            TheirWorld.SetActive(false);
        }
    }

    public void Activate(bool isMine, bool showLocation)
    {
        MyWorld.SetActive(isMine);
        TheirWorld.SetActive(!isMine);
        OtherWorld.SetActive(false);
        Border.SetActive(true);
        Location.SetActive(showLocation);

        // During the tutorial, disabling the shadow's collider on the player's own kingdom keeps
        // taps from landing on it.
        if (TutorialManager.Instance.IsRunning && isMine)
        {
            shadowObject.GetComponent<BoxCollider>().enabled = false;
        }

        UpdateWorld();
    }

    /// <summary>
    /// Only disables the arrow colliders during the tutorial on the player's own kingdom; in every
    /// other case it changes nothing.
    /// </summary>
    public void EnableArrows(bool isMine)
    {
        if (TutorialManager.Instance.IsRunning && isMine)
        {
            BoxCollider[] arrows = ArrowControl.GetComponentsInChildren<BoxCollider>();
            for (int i = 0; i < arrows.Length; ++i)
            {
                arrows[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Shows an arrow for each non-null neighbor. Its label and flag icon come from the wonder data
    /// for the neighbor's world; if that data is missing, the arrow is hidden again and an error is
    /// logged.
    /// </summary>
    public void UpdateArrow(ActiveKingdom left, ActiveKingdom right, ActiveKingdom bottom, ActiveKingdom top)
    {
        ArrowControl.SetActive(true);

        ArrowLeft.SetActive(null != left);
        ArrowRight.SetActive(null != right);
        ArrowBottom.SetActive(null != bottom);
        ArrowTop.SetActive(null != top);

        if (null != left)
        {
            DB.WonderData wonderData = DB.DBManager.inst.DB_Wonder.Get(left.WorldID);
            if (null != wonderData)
            {
                LeftLabel.text = wonderData.LabelName;
                LeftSprite.spriteName = wonderData.FlagIconPath;
            }
            else
            {
                ArrowLeft.SetActive(false);
                D.error ("[MiniMapController]UpdateArrow: Lack of server wonder data. Left - world_id = " + left.WorldID);
            }
        }
        if (null != right)
        {
            DB.WonderData wonderData = DB.DBManager.inst.DB_Wonder.Get(right.WorldID);
            if (null != wonderData)
            {
                RightLabel.text = wonderData.LabelName;
                RightSprite.spriteName = wonderData.FlagIconPath;
            }
            else
            {
                ArrowRight.SetActive(false);
                D.error ("[MiniMapController]UpdateArrow: Lack of server wonder data. Right - world_id = " + right.WorldID);
            }
        }
        if (null != bottom)
        {
            DB.WonderData wonderData = DB.DBManager.inst.DB_Wonder.Get(bottom.WorldID);
            if (null != wonderData)
            {
                BottomLabel.text = wonderData.LabelName;
                BottomSprite.spriteName = wonderData.FlagIconPath;
            }
            else
            {
                ArrowBottom.SetActive(false);
                D.error ("[MiniMapController]UpdateArrow: Lack of server wonder data. Botton - world_id = " + bottom.WorldID);
            }
        }
        if (null != top)
        {
            DB.WonderData wonderData = DB.DBManager.inst.DB_Wonder.Get(top.WorldID);
            if (null != wonderData)
            {
                TopLabel.text = wonderData.LabelName;
                TopSprite.spriteName = wonderData.FlagIconPath;
            }
            else
            {
                ArrowTop.SetActive(false);
                D.error ("[MiniMapController]UpdateArrow: Lack of server wonder data. Top - world_id = " + top.WorldID);
            }
        }

    }

    public void OnResourceVisiblityChanged(bool visible)
    {
        ResourceControl.SetActive(visible);
    }


    public void OnAllianceVisiblityChanged(bool visible)
    {
        AllianceControl.SetActive(visible);
    }

    public void OnAllianceWarVisiblityChanged(bool visible)
    {
        // The war overlay is always cleared first, so toggling it never stacks duplicate markers.
        Logger.Log("OnAllianceWarVisiblityChanged = " + visible.ToString());
        ClearAllianceWarEnemy();
        if (visible)
        {
            List<AllianceWarTrackData.TrackMemberData> memberLists = AllianceWarPayload.Instance.TrackData.MemberDataList;
            if (null != memberLists)
            {
                for (int i = 0; i < memberLists.Count; i++)
                {
                    PlotFlag(memberLists[i].Location, MiniMapFlag.Enemy);
                }
            }

            // Only a fortress whose kingdom id is above 0 is plotted.
            if (AllianceWarPayload.Instance.TrackData.TrackedFortressLocation.K > 0)
            {
                PlotFlag(AllianceWarPayload.Instance.TrackData.TrackedFortressLocation, MiniMapFlag.EnemyFortress);
            }
        }
    }

    /// <summary>
    /// Destroy is deferred, so each child is also deactivated at once to hide it in the current
    /// frame.
    /// </summary>
    void ClearAllianceWarEnemy()
    {
        int countChildren = AllianceWarControl.transform.childCount;
        for (int i = 0; i < countChildren; i++)
        {
            Transform transChild = AllianceWarControl.transform.GetChild(i);
            if (transChild)
            {
                NGUITools.SetActive(transChild.gameObject, false);
                Destroy(transChild.gameObject);
            }
        }
    }

    public void MoveLocation(Coordinate location)
    {
        MoveGameObject(location, this.Location);
    }

    /// <summary>
    /// These handlers look up the kingdom one step away on the grid; a higher kingdom Y lies higher
    /// in world space. The lookup result is passed to SwitchKingdom unchecked.
    /// </summary>
    public void OnRight()
    {
        int kingdomX = m_KingdomX + 1;
        int kingdomY = m_KingdomY;
        ActiveKingdom target = PVPMapData.MapData.FindKingdomByLocation(kingdomX, kingdomY);
        MiniMapSystem.Instance.SwitchKingdom(target);
    }

    public void OnLeft()
    {
        int kingdomX = m_KingdomX - 1;
        int kingdomY = m_KingdomY;
        ActiveKingdom target = PVPMapData.MapData.FindKingdomByLocation(kingdomX, kingdomY);
        MiniMapSystem.Instance.SwitchKingdom(target);
    }

    public void OnTop()
    {
        int kingdomX = m_KingdomX;
        int kingdomY = m_KingdomY + 1;
        ActiveKingdom target = PVPMapData.MapData.FindKingdomByLocation(kingdomX, kingdomY);
        MiniMapSystem.Instance.SwitchKingdom(target);
    }

    public void OnBottom()
    {
        int kingdomX = m_KingdomX;
        int kingdomY = m_KingdomY - 1;
        ActiveKingdom target = PVPMapData.MapData.FindKingdomByLocation(kingdomX, kingdomY);
        MiniMapSystem.Instance.SwitchKingdom(target);
    }

    /// <summary>
    /// Places the location marker on the current map tile, then plots the player's city, every
    /// other alliance member whose city data is found (R4 and R5 as leaders), and the alliance's
    /// main fortress. PlotFlag drops any of these that lie outside this kingdom.
    /// </summary>
    private void UpdateWorld()
    {
        MoveLocation(PVPSystem.Instance.Map.CurrentKXY);
        Coordinate coord = PlayerData.inst.playerCityData.cityLocation;
        PlotFlag(coord, MiniMapFlag.Yourself);

        DB.AllianceData allianceData = DB.DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
        if (allianceData != null)
        {
            var it = allianceData.members.datas.GetEnumerator();
            while (it.MoveNext())
            {
                KeyValuePair<long, DB.AllianceMemberData> pair = it.Current;
                DB.AllianceMemberData memberData = pair.Value;
                if (memberData.uid != PlayerData.inst.uid)
                {
                    DB.CityData cityData = DB.DBManager.inst.DB_City.GetByUid(memberData.uid);
                    if (cityData != null)
                    {
                        switch ((AllianceManager.Rank)memberData.title)
                        {
                            case AllianceManager.Rank.R4:
                            case AllianceManager.Rank.R5:
                                PlotFlag(cityData.cityLocation, MiniMapFlag.Leader);
                                break;
                            default:
                                PlotFlag(cityData.cityLocation, MiniMapFlag.Member);
                                break;

                        }
                    }
                }
            }
        }

        DB.AllianceFortressData af = DB.DBManager.inst.DB_AllianceFortress.GetMyMainFortress();
        if (af != null)
        {
            PlotFlag(af.Location, MiniMapFlag.Fortress);
        }
    }

    /// <summary>
    /// Locations in another world are ignored. For every flag value, the clone is placed as a child
    /// of a group: the player's own flag goes directly under this cell so it ignores the visibility
    /// toggles, enemy flags go under AllianceWarControl, and all others go under AllianceControl.
    /// </summary>
    private void PlotFlag(Coordinate location, MiniMapFlag flag)
    {
        if (location.K != m_ActiveKingdom.WorldID)
        {
            return;
        }

        GameObject clone = null;
        if (flag == MiniMapFlag.Leader)
        {
            clone = Instantiate(MiniMapSystem.Instance.Leader.gameObject);
        }
        else if (flag == MiniMapFlag.Member)
        {
            clone = Instantiate(MiniMapSystem.Instance.Member.gameObject);
        }
        else if (flag == MiniMapFlag.Yourself)
        {
            clone = Instantiate(MiniMapSystem.Instance.Yourself.gameObject);
        }
        else if (flag == MiniMapFlag.Fortress)
        {
            clone = Instantiate(MiniMapSystem.Instance.Fortress.gameObject);
        }
        else if (flag == MiniMapFlag.Enemy)
        {
            clone = Instantiate(MiniMapSystem.Instance.Enemy.gameObject);
        } 
        else if (flag == MiniMapFlag.EnemyFortress)
        {
            clone = Instantiate(MiniMapSystem.Instance.EnemyFortress.gameObject);
        }
        if (clone)
        {
            clone.SetActive(true);
            if (flag == MiniMapFlag.Yourself)
            {
                clone.transform.parent = gameObject.transform;
            }
            else if (flag == MiniMapFlag.Enemy || flag == MiniMapFlag.EnemyFortress)
            {
                clone.transform.parent = AllianceWarControl.gameObject.transform;
            }
            else
            {
                clone.transform.parent = AllianceControl.gameObject.transform;
            }

            m_LandMarkList.Add(clone);

            // Templates must carry a MiniMapLandMark; the camera reads X and Y from it when a
            // marker is tapped.
            MiniMapLandMark landMark = clone.GetComponent<MiniMapLandMark>();
            landMark.X = location.X;
            landMark.Y = location.Y;

            MoveGameObject(location, clone);
        }
    }

    /// <summary>
    /// Sets the world position with z = 0 and resets rotation. Scale is reset to one relative to
    /// the parent.
    /// </summary>
    private void MoveGameObject(Coordinate location, GameObject go)
    {
        Vector2 position = ConvertXYToWorldPoint(location.X, location.Y);
        go.transform.position = (Vector3)position;
        go.transform.rotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
    }

    public Vector2 ConvertXYToWorldPoint(long tileX, long tileY)
    {
        return ConvertKXYToWorldPoint(m_KingdomX, m_KingdomY, tileX, tileY);
    }

    /// <summary>
    /// Kingdom (2, 3) with 100 tiles per side and Inner 100: tile (50, 20) gives x = 2.5 × 100 =
    /// 250 and y = 2.8 × 100 = 280.
    /// </summary>
    public static Vector2 ConvertKXYToWorldPoint(int kingdomX, int kingdomY, long tileX, long tileY)
    {
        float worldX = kingdomX + tileX / PVPMapData.MapData.TilesPerKingdom.x;
        float worldY = kingdomY - tileY / PVPMapData.MapData.TilesPerKingdom.y;
        worldX *= MiniMapSystem.Inner.x;
        worldY *= MiniMapSystem.Inner.y;
        return new Vector2(worldX, worldY);
    }

}
