/*
 * Lists artifacts from a server ArrayList and marks the owned ones on a mini-map. OnShow stores
 * the list and initialises the item pool, then Decode turns each Hashtable into an
 * ArtifactItemInfo. ShowArtifactContent builds one pooled ArtifactSlotItemRenderer per entry in
 * the grid. ShowArtifactMapContent then clones artifactPrefab onto the map texture for entries
 * with an owner and non-negative coordinates. ClearData runs at the start of each list build and
 * on hide; it returns the list items to the pool and destroys the map clones.
 */
using DB;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;

public class ArtifactDlg : Dialog
{
    #region Dialog.DialogParameter
    public class Parameter : Dialog.DialogParameter
    {
        /// <summary>
        /// Elements that are not Hashtables are skipped by Decode.
        /// </summary>
        public ArrayList artifactData;
    }
    #endregion

    #region class used to store data
    public class ArtifactItemInfo
    {
        public long artifactId;
        public long ownerUid;
        public string ownerName;
        public long mapX;
        public long mapY;
        public bool isInHomeKingdom = true;

        public ArtifactItemInfo(long artifactId, long ownerUid, string ownerName, long mapX, long mapY, long currentKingdom)
        {
            this.artifactId = artifactId;
            this.ownerUid = ownerUid;
            this.ownerName = ownerName;
            this.mapX = mapX;
            this.mapY = mapY;
			// A negative kingdom, which is Decode's starting value, counts as home. For example,
			// with the player in world 12, a kingdom of 12 or -1 gives true and 15 gives false.
			this.isInHomeKingdom = ((currentKingdom < 0) || (currentKingdom == PlayerData.inst.userData.world_id));
        }

        /// <summary>
        /// Returns an empty string when the id is zero or less or has no config entry.
        /// </summary>
        public string ArtifactImagePath
        {
            get 
            {
                if(artifactId > 0)
                {
                    ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(artifactId);
                    if (artifactInfo != null)
                        return artifactInfo.ImagePath;
                }
                return string.Empty;
            }
        }
    }
    #endregion

    #region public
    public UITexture artifactPrefab;
    public UITexture miniMapTexture;
    public UIScrollView scrollView;
    public UIGrid grid;
    public GameObject itemPrefab;
    public GameObject itemRoot;
    #endregion

    #region 
    /// <summary>
    /// Divisors that turn map coordinates into fractions of the mini-map texture's width and height
    /// in ShowArtifactMapContent.
    /// </summary>
    private const float MAP_COORDINATE_LENGTH_X = 1279;
    private const float MAP_COORDINATE_LENGTH_Y = 2559;
    #endregion

    #region private
    /// <summary>
    /// Keyed by the entry's index in _artifactInfoList.
    /// </summary>
    private Dictionary<int, ArtifactSlotItemRenderer> itemDict = new Dictionary<int, ArtifactSlotItemRenderer>();
    private GameObjectPool itemPool = new GameObjectPool();
    private List<ArtifactItemInfo> _artifactInfoList = new List<ArtifactItemInfo>();
    private ArrayList _artifactData;
    private List<GameObject> _miniMapArtifacts = new List<GameObject>();
    #endregion

    #region override
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter artifactParam = orgParam as Parameter;
        if (artifactParam != null)
        {
            _artifactData = artifactParam.artifactData;
        }
        itemPool.Initialize(itemPrefab, itemRoot);
        Decode(_artifactData);
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearData();
    }
    #endregion

    #region private
    private void UpdateUI()
    {
        ShowArtifactContent();
        ShowArtifactMapContent();
    }

    private void ShowArtifactContent()
    {
        // ClearData also destroys the map clones. Because UpdateUI builds the list before the map,
        // the old clones are gone before new ones are created.
        ClearData();
        if (_artifactInfoList != null)
        {
            for (int i = 0; i < _artifactInfoList.Count; i++)
            {
                ArtifactSlotItemRenderer itemRenderer = CreateItemRenderer(_artifactInfoList[i]);
                itemDict.Add(i, itemRenderer);
            }
        }
        Reposition();
    }

    private void ShowArtifactMapContent()
    {
        if (_artifactInfoList == null || _artifactInfoList.Count <= 0)
            return;
        // Example with a 400x800 texture, prefab origin (-200, 400), icon 40x40, mapX 640 and mapY
        // 1280. The fractions are about 0.5004 and 0.5002, so the offsets are about 200.16 and
        // 400.16. That gives finalX ≈ 0.16 - 40 = -39.84 and finalY ≈ -0.16 + 40 = 39.84.
        int textureWidth = miniMapTexture.width;
        int textureHeight = miniMapTexture.height;
        float miniMapTextureOffsetX = artifactPrefab.transform.localPosition.x;
        float miniMapTextureOffsetY = artifactPrefab.transform.localPosition.y;
        // These keep the size of the last clone that had a UITexture. They stay 0 until one is
        // found, and then no edge correction is applied.
        float prefabWidth = 0;
        float prefabHeight = 0;
        for (int i = 0; i < _artifactInfoList.Count; ++i)
        {
            // Owner uid must be positive and both coordinates non-negative. Entries still at
            // Decode's -1 coordinates are skipped.
            if (_artifactInfoList[i].ownerUid > 0 && _artifactInfoList[i].mapX >= 0 && _artifactInfoList[i].mapY >= 0)
            {
                GameObject artifactClone = Utils.DuplicateGOB(artifactPrefab.gameObject, artifactPrefab.transform.parent);
                if (artifactClone != null)
                {
                    UITexture itemTexture = artifactClone.GetComponent<UITexture>();
                    if (itemTexture != null)
                    {
                        BuilderFactory.Instance.HandyBuild(itemTexture, _artifactInfoList[i].ArtifactImagePath, null);
                        prefabWidth = itemTexture.width;
                        prefabHeight = itemTexture.height;
                    }

                    float formatCoordinateX = _artifactInfoList[i].mapX / MAP_COORDINATE_LENGTH_X;
                    float formatCoordinateY = _artifactInfoList[i].mapY / MAP_COORDINATE_LENGTH_Y;
                    float itemRendererX = formatCoordinateX * textureWidth;
                    float itemRendererY = formatCoordinateY * textureHeight;
                    float finalX = miniMapTextureOffsetX + itemRendererX;
                    // Y is subtracted, so a larger mapY places the icon lower from the prefab's
                    // origin.
                    float finalY = miniMapTextureOffsetY - itemRendererY;
                    // Icons more than one icon size in from the origin are shifted back by one
                    // icon width or height. Icons nearer the origin are left in place.
                    if (itemRendererX > prefabWidth)
                    {
                        finalX -= prefabWidth;
                    }
                    if (itemRendererY > prefabHeight)
                    {
                        finalY += prefabHeight;
                    }
                    artifactClone.transform.localPosition = new Vector3(finalX, finalY, 0);
                    artifactClone.SetActive(true);
                    _miniMapArtifacts.Add(artifactClone);
                }
            }
        }
    }

    private void Decode(ArrayList data)
    {
        _artifactInfoList.Clear();
        if (data != null)
        {
            Hashtable artifactData = null;
            for (int i = 0; i < data.Count; i++)
            {
                artifactData = data[i] as Hashtable;
                if (artifactData != null)
                {
                    // Starting values. Coordinates and kingdom at -1 make an entry skipped on the
                    // map and counted as being in the home kingdom.
                    long artifactId = 0;
                    long ownerUid = 0;
                    string ownerName = string.Empty;
                    long mapX = -1;
                    long mapY = -1;
                    long currentKingdom = -1;
                    DatabaseTools.UpdateData(artifactData, "artifact_id", ref artifactId);
                    DatabaseTools.UpdateData(artifactData, "owner_uid", ref ownerUid);
                    DatabaseTools.UpdateData(artifactData, "username", ref ownerName);
                    DatabaseTools.UpdateData(artifactData, "map_x", ref mapX);
                    DatabaseTools.UpdateData(artifactData, "map_y", ref mapY);
                    DatabaseTools.UpdateData(artifactData, "current_world_id", ref currentKingdom);
                    _artifactInfoList.Add(new ArtifactItemInfo(artifactId, ownerUid, ownerName, mapX, mapY, currentKingdom));
                }
            }
        }
    }

    /// <summary>
    /// clear the ganerated gameobject
    /// </summary>
    private void ClearData()
    {
        foreach (KeyValuePair<int, ArtifactSlotItemRenderer> itemPair in itemDict)
        {
            GameObject item = itemPair.Value.gameObject;
            // Items are deactivated before being released to the pool.
            item.SetActive(false);
            itemPool.Release(item);
        }
        itemDict.Clear();
        itemPool.Clear();
        _miniMapArtifacts.ForEach(x => Destroy(x));
        _miniMapArtifacts.Clear();
    }

    private void Reposition()
    {
        grid.repositionNow = true;
        grid.Reposition();
        scrollView.ResetPosition();
        scrollView.gameObject.SetActive(false); //force to refresh the scrollview listbinding
        scrollView.gameObject.SetActive(true);
    }

    private ArtifactSlotItemRenderer CreateItemRenderer(ArtifactItemInfo artifactItemInfo)
    {
        // The pooled item is parented under the grid, so Reposition lays it out.
        GameObject newItemObj = itemPool.AddChild(grid.gameObject);
        newItemObj.SetActive(true);
        ArtifactSlotItemRenderer itemRender = newItemObj.GetComponent<ArtifactSlotItemRenderer>();
        itemRender.SetData(artifactItemInfo);
        return itemRender;
    }
    #endregion
}
