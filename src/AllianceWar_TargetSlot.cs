/*
 * Fills one war-list slot with a rally target: a name label, an "X:, Y:" location label and a
 * model instantiated under a prefab root. Setup reads the rally from DB_Rally and picks one
 * presenter in a fixed order: boss camp, alliance portal, wonder, wonder tower, fortress, temple,
 * city. Each presenter sets Name and Location, then RegenerateTargetGameObject destroys the
 * previous model, loads and instantiates the new prefab, parents it under the root, sets its
 * transform and moves everything under the root to the "SmallViewport" layer. Height offsets are
 * then applied to the root, not to the model itself.
 */
using System;
using UnityEngine;
using UI;

public class AllianceWar_TargetSlot : MonoBehaviour
{
    public int layerIndex = 0;
    /// <summary>
    /// Backing field for Location; the setter also rewrites the location label.
    /// </summary>
    private Coordinate _Location ;
    
    [SerializeField]
	private AllianceWar_TargetSlot.Panel panel;

    /// <summary>
    /// References set in the inspector or rebound by Reset; targetPrefab holds the model currently
    /// shown.
    /// </summary>
    [Serializable]
	protected class Panel
	{
        public UILabel targetName;
        public UILabel targetLocation;
        public Transform targetPrefabRoot;
        public UITexture TT_AllianceBoss;
        [HideInInspector]
        public GameObject targetPrefab;
	}

    private GameObject RegenerateTargetGameObject(string type)
	{
        // This overload places the model at local position Vector3.one; SetFortress overwrites
        // position and scale afterwards.
        return RegenerateTargetGameObject(type, Vector3.one, Vector3.one);
	}

	private GameObject RegenerateTargetGameObject(string type, Vector3 localPosition, Vector3 localScale, Quaternion localRotation = new Quaternion(), string prefabPath = "")
	{
        // The old model is destroyed first so the root does not gain a second model alongside the
        // new one.
        if (panel.targetPrefab != null)
        {
            GameObject.Destroy(panel.targetPrefab);
            panel.targetPrefab = null;
        }

        panel.targetPrefab = GetTargetPrefab(type, prefabPath);
		// A failed load leaves targetPrefab null, and callers that pass it on check for null.
		if(panel.targetPrefab != null)
        {
			panel.targetPrefab.name = type;
            panel.targetPrefab.transform.parent = panel.targetPrefabRoot;
            panel.targetPrefab.transform.localPosition = localPosition;
            panel.targetPrefab.transform.localRotation = localRotation;
            panel.targetPrefab.transform.localScale = localScale;
            // Applies the layer to every transform under the root, including the root itself.
            SetLayer("SmallViewport");
		}
		return panel.targetPrefab;
    }

    [HideInInspector]
	public string Name
    {
        get
        {
            return panel.targetName.text;
        }

        set
        {
            panel.targetName.text = value;
        }
    }
    
    [HideInInspector]
	public Coordinate Location
    {
        get
        {
            return _Location;
        }

        set
        {
            _Location = value;
            // A location with X 120 and Y 45 shows as "X:120, Y:45".
            panel.targetLocation.text = string.Format("X:{0}, Y:{1}", _Location.X, _Location.Y);
        }
    }

    /// <summary>
	/// Sets the unity sorting layer of the sprites.
	/// </summary>
	/// <param name="layerName">Layer name.</param>
	public void SetSortingLayer(string layerName)
	{
		if(panel.targetPrefab == null)
		{
			return;
		}

		SpriteRenderer[] sprs = panel.targetPrefab.gameObject.GetComponentsInChildren<SpriteRenderer>();
		for(int i=0; sprs!=null && i<sprs.Length; ++i)
		{
			sprs[i].sortingLayerName = layerName;
		}
        // GetChild(0) needs at least one child under the root; that child is re-centred after the
        // sorting change.
        var child = panel.targetPrefabRoot.GetChild(0);
        if(child != null)
        {
            child.localPosition = Vector3.zero;
        }
	}


    /// <summary>
	/// Sets the layer by name for all objects under the prefab root.
	/// </summary>
	/// <param name="layerName">Layer name.</param>
	public void SetLayer(string layerName)
	{
		layerIndex = LayerMask.NameToLayer(layerName);

        Transform[] transforms = panel.targetPrefabRoot.gameObject.GetComponentsInChildren<Transform>();
		for(int i=0; transforms!=null && i<transforms.Length; ++i)
		{	
            transforms[i].gameObject.layer = layerIndex;
		}
	}

    public void Setup(long rallyId, float targetOffset = 80f, bool setWithOriginOffset = true)
    {
        // Branch order decides the presenter: boss rallies come first, then location checks for
        // wonder and tower, then fortress and temple by fortressId, then the target city. If
        // nothing matches, the slot keeps what it already showed.
        DB.RallyData rallyData = DB.DBManager.inst.DB_Rally.Get(rallyId);
        if (rallyData != null)
        {
            // A boss rally of any type except TYPE_RALLY_RAB uses the world-boss view if
            // DB_WorldBossDB has the boss, and otherwise the GVE camp view.
            if (rallyData.bossId != 0 && rallyData.type != DB.RallyData.RallyType.TYPE_RALLY_RAB)
            {
                var bossData = DB.DBManager.inst.DB_WorldBossDB.Get(rallyData.bossId);
                if (bossData != null)
                {
                    SetWorldBoss(rallyId, bossData.configId, targetOffset, setWithOriginOffset);
                }
                else
                {
                    SetBoss(rallyId, targetOffset);
                }

                return;
            }
            else if(rallyData.bossId != 0 && rallyData.type == DB.RallyData.RallyType.TYPE_RALLY_RAB)
            {
                SetAlliancePortal(rallyId);
                return;
            }

            if (WonderUtils.IsWonder(rallyData.location))
            {
                SetWonder(rallyData.location, targetOffset, setWithOriginOffset);
                return;
            }
            else if (WonderUtils.IsWonderTower(rallyData.location))
            {
                SetWonderTower(rallyData.location, targetOffset, setWithOriginOffset);
                return;
            }

            DB.AllianceFortressData fortressData
                = DB.DBManager.inst.DB_AllianceFortress.Get(rallyData.fortressId);
            if(fortressData != null)
            {
                // Fortress and temple are both looked up by fortressId; the fortress table is
                // tried first.
                SetFortress(rallyData.fortressId);
                return;
            }

            DB.AllianceTempleData templeData
                = DB.DBManager.inst.DB_AllianceTemple.Get(rallyData.fortressId);
            if(templeData!=null)
            {
                SetAllianceBuilding(rallyId);
                return;
            }

            DB.CityData cityData = DB.DBManager.inst.DB_City.Get(rallyData.targetCityId);
            if (cityData != null)
            {
                SetCity(rallyData.targetCityId, targetOffset);
                return;
            }
        }
    }

    public void SetEmpty()
    {
        // Setting Location to zero also rewrites the label to the zero coordinate.
        Name = string.Empty;
        Location = Coordinate.zero;

        if (panel.targetPrefab != null)
        {
            GameObject.Destroy(panel.targetPrefab);
        }
    }

    public void SetCity(long cityId, float targetOffset = 0.0f)
    {
        DB.CityData cityData = DB.DBManager.inst.DB_City.Get(cityId);

        if (cityData != null)
        {
            Name = cityData.cityName;
            Location = cityData.cityLocation;

            // The level is clamped to the range 1 to CityPrefabNames.Length; for example level 0
            // loads "tiles_stronghold_lv1", and with 10 names level 25 loads
            // "tiles_stronghold_lv10".
            GameObject targetPrefab = RegenerateTargetGameObject(string.Format("tiles_stronghold_lv{0}", Mathf.Min(Mathf.Max(1.0f, cityData.level), MapUtils.CityPrefabNames.Length)));

            // The root sits 35 plus the offset high; Setup passes 80 by default, giving 115.
            ResetTargetPosition(targetPrefab, 35f + targetOffset);
        }
        else
        {
            SetEmpty();
        }
    }

	public void SetWonder(Coordinate loc, float targetOffset = 0.0f, bool setWithOriginOffset = true)
	{
		Name = Utils.XLAT("throne_wonder_name");
		Location = loc;
        float wonderTargetOffset = 130f;
        GameObject targetPrefab = RegenerateTargetGameObject("wonder_northern02", Vector3.zero, new Vector3(0.35f, 0.35f, 1.0f));

        // With setWithOriginOffset the root height is a fixed 130 and targetOffset is ignored.
        ResetTargetPosition(targetPrefab, setWithOriginOffset ? wonderTargetOffset : targetOffset);
        WonderVFX vfx=targetPrefab.GetComponent<WonderVFX>();
        if(null!=vfx){
            vfx.Reset();
        }
    }
    public void SetWonderTower(Coordinate loc, float targetOffset = 0.0f, bool setWithOriginOffset = true)
    {
        int towerId = (int)WonderUtils.GetWonderTowerID(loc);
		Name = WonderUtils.GetWonderTowerName(towerId);
		Location = loc;
        string prefabName = WonderUtils.GetWonderTowerPrefabName(towerId);
        GameObject targetPrefab = RegenerateTargetGameObject(prefabName, Vector3.zero, new Vector3(0.55f, 0.55f, 1.0f));

        ResetTargetPosition(targetPrefab, 
            setWithOriginOffset ? -15f : targetOffset);

        // Resets the root's scale to 1 and sets particle scalers under it to 0.25.
        ResetTargetScale(targetPrefab.transform.parent.gameObject, 1.0f, 0.25f);

        WonderTowerVFX vfx=targetPrefab.GetComponent<WonderTowerVFX>();
        if(null!=vfx){
            vfx.Reset();
        }
    }

    public void SetFortress(long fortressId)
    {
        var fortressData = DB.DBManager.inst.DB_AllianceFortress.Get(fortressId);
        if (fortressData != null)
        {
            AllianceBuildingStaticInfo staticInfo = null;
            staticInfo = ConfigManager.inst.DB_AllianceBuildings.Get(fortressData.ConfigId);
            // A non-empty fortress name wins; otherwise the localized name from the building
            // config is used.
            if (fortressData != null && !string.IsNullOrEmpty(fortressData.Name))
                Name = fortressData.Name;
            else
                Name = staticInfo.LocalName;
            Location = fortressData.Location;

            GameObject targetObject = null;
            AllianceBuildingStaticInfo bInfo =
                ConfigManager.inst.DB_AllianceBuildings.Get(fortressData.ConfigId);
            // Only FORTRESS and TURRET_1 types create a model; any other type creates none and
            // leaves the previous model in place.
            if(bInfo.type == (int)StaticAssemblyType.FORTRESS)
            {
                targetObject = RegenerateTargetGameObject("tiles_alliance_fortress");
                // Position and scale are set after regeneration, replacing the Vector3.one
                // defaults of the short overload.
                targetObject.transform.localPosition = new Vector3(0f, 27.21f, 0f);
                targetObject.transform.localScale = new Vector3(0.85f, 0.85f, 1f);

            }
            else if(bInfo.type == (int)StaticAssemblyType.TURRET_1)
            {
                targetObject = RegenerateTargetGameObject("tiles_alliance_turret");
                targetObject.transform.localPosition = new Vector3(0f, -35f, 0f);
                targetObject.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
            }

            if(targetObject){
                AllianceFortressController VFXController = targetObject.GetComponent<AllianceFortressController>();
                if(VFXController)
                    VFXController.UpdateForWarList(fortressData);
            }
        }
    }

    /// <summary>
    /// Shows an altar at a given location without reading any rally data.
    /// </summary>
    public void TempSetTemple(Coordinate location)
    {
        GameObject targetObject = null;
        Name = Utils.XLAT("alliance_altar_name");
        Location = location;
        targetObject = RegenerateTargetGameObject("tiles_alliance_dragon_altar", Vector3.zero, new Vector3(0.85f, 0.85f, 1f));
        
        // Particles are stopped only when the altar controller is present.
        AllianceDragonAltarController altar = targetObject.GetComponent<AllianceDragonAltarController>();
        if(altar != null)
        {
            altar.Reset();
            StopParticles(targetObject);
        }

        if(targetObject != null)
        {
            AllianceFortressController VFXController = targetObject.GetComponent<AllianceFortressController>();
            if(VFXController)
                VFXController.UpdateForWarList(null);
        }
    }


    private void StopParticles(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }
        // Particles are stopped and their objects deactivated so the slot shows a still model.
        ParticleSystem[] particles = obj.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < particles.Length; ++i)
        {
            particles[i].Stop();
            particles[i].gameObject.SetActive(false);
        }
    }

    private void SetBoss(long rallyId, float targetOffset)
	{
        DB.RallyData data = DB.DBManager.inst.DB_Rally.Get(rallyId);
        if (data != null)
        {
            ConfigGveBossData bossData = ConfigManager.inst.DB_GveBoss.GetData(data.bossId);
            if (bossData != null)
            {
                Name = Utils.XLAT(bossData.name);
                Location = data.location;

                GameObject targetPrefab;
                targetPrefab = RegenerateTargetGameObject("tiles_gve_camp", new Vector3(0f, 35f, 0f), Vector3.one);

                ResetTargetPosition(targetPrefab, targetOffset);
                StopParticles(targetPrefab);
            }
        }
    }

    private void SetWorldBoss(long rallyId, long configId, float targetOffset,bool setWithOriginOffset = true)
    {
        DB.RallyData data = DB.DBManager.inst.DB_Rally.Get(rallyId);

        if (data != null)
        {
            WorldBossStaticInfo bossData = ConfigManager.inst.DB_WorldBoss.GetData(configId);
            if (bossData != null)
            {
                Name = bossData.LocalName;
                Location = data.location;

                GameObject targetPrefab;
                // World-boss models load from "Prefab/Monster/" with the boss Type as the prefab
                // name, scaled by 1.2 with rotation components (0,180,0,0).
                targetPrefab = RegenerateTargetGameObject(bossData.Type, Vector3.zero, Vector3.one*1.2f, 
                    new Quaternion(0,180,0,0),"Prefab/Monster/");
                if (targetPrefab != null)
                {
                    // The root goes to height -30 when setWithOriginOffset is true, otherwise to
                    // targetOffset, and is pushed to z -100.
                    targetPrefab.transform.parent.localPosition = new Vector3(targetPrefab.transform.parent.localPosition.x, setWithOriginOffset? -30f : targetOffset,  -100);
                    StopParticles(targetPrefab);
                }
            }
        }
    }

    private void SetAlliancePortal(long rallyId)
    {
        DB.RallyData data = DB.DBManager.inst.DB_Rally.Get(rallyId);
        if (data != null)
        {
            AllianceBossInfo bossData = ConfigManager.inst.DB_AllianceBoss.Get(data.bossId);
            if (bossData != null)
            {
                Name = Utils.XLAT(bossData.name);
                Location = data.location;

                GameObject targetPrefab;
                targetPrefab = RegenerateTargetGameObject("tiles_alliance_portal", new Vector3(0f, -20f, 0f),Vector3.one*0.7f);

                if (targetPrefab != null)
                {
                    if(targetPrefab.GetComponent<AlliancePortalController>()!=null)
                        targetPrefab.GetComponent<AlliancePortalController>().Reset();
                }
            }
        }
    }
    private void SetAllianceBuilding(long rallyId){
        DB.RallyData data = DB.DBManager.inst.DB_Rally.Get(rallyId);
        if (data != null)
        {
            // The map tile decides first: only an AllianceTemple tile builds the altar model; with
            // no tile reference the temple table is checked by fortressId instead.
            TileData tileData = PVPMapData.MapData.GetReferenceAt(data.location);
            if(tileData != null)
            {
                GameObject targetObject = null;
                if (tileData.TileType == TileType.AllianceTemple)
                {
                    Name = Utils.XLAT("alliance_altar_name");
                    Location = data.location;
                    targetObject = RegenerateTargetGameObject("tiles_alliance_dragon_altar", new Vector3(0f, -15f, 0f), new Vector3(0.85f, 0.85f, 1f));
                    AllianceDragonAltarController altar = targetObject.GetComponent<AllianceDragonAltarController>();
                    ResetDragonAltarStatus(altar);
                }

                if(targetObject)
                {
                    AllianceFortressController VFXController = targetObject.GetComponent<AllianceFortressController>();
                    if(VFXController)
                        VFXController.UpdateForWarList(null);
                }
            }
            else
            {
                DB.AllianceTempleData templeData = DB.DBManager.inst.DB_AllianceTemple.Get(data.fortressId);
                GameObject targetObject = null;
                if (templeData != null)
                {
                    Name = Utils.XLAT("alliance_altar_name");
                    Location = data.location;
                    targetObject = RegenerateTargetGameObject("tiles_alliance_dragon_altar", new Vector3(0f, -15f, 0f), new Vector3(0.85f, 0.85f, 1f));
                    AllianceDragonAltarController altar = targetObject.GetComponent<AllianceDragonAltarController>();
                    ResetDragonAltarStatus(altar);
                     if(targetObject != null)
                        {
                            AllianceFortressController VFXController = targetObject.GetComponent<AllianceFortressController>();
                            if(VFXController)
                                VFXController.UpdateForWarList(null);
                        }
                }
            }
        }
    }

    private void ResetDragonAltarStatus(AllianceDragonAltarController altar)
	{
		if(altar != null){
            altar.Reset();
            StopParticles(altar.gameObject);
		}
	}

    public void OnGotoClick()
    {
        // The dialog closes before the jump to the tile built from the location's K, X and Y.
        UIManager.inst.CloseDlg();
		LPTile lpTile = new LPTile();
		lpTile.k = this.Location.K;
		lpTile.x = this.Location.X;
		lpTile.y = this.Location.Y;
		LinkerHub.Instance.LHGotoTile(lpTile);
    }

    public void Reset()
    {
        // Rebinds the panel by child name, so children named "Name", "LocationText",
        // "AllianceBoss" and "PrefabRoot" must exist.
        GameObject goName = transform.Find("Name").gameObject;
        panel.targetName = goName.GetComponent<UILabel>();

        goName = transform.Find("LocationText").gameObject;
        panel.targetLocation = goName.GetComponent<UILabel>();

        goName = transform.Find("AllianceBoss").gameObject;
        panel.TT_AllianceBoss = goName.GetComponent<UITexture>();

        goName = transform.Find ("PrefabRoot").gameObject;
        panel.targetPrefabRoot = goName.transform;
    }

    private GameObject GetTargetPrefab(string type, string prefabPath = "")
    {
        // An empty prefabPath selects "Prefab/Tiles/"; for example "tiles_gve_camp" becomes
        // "Prefab/Tiles/tiles_gve_camp".
        string path = string.Format("{0}{1}",
            string.IsNullOrEmpty(prefabPath) ?"Prefab/Tiles/":prefabPath, type);

        if (path != string.Empty)
        {
            UnityEngine.Object obj = AssetManager.Instance.HandyLoad(path, null);
            // A failed load is logged and returns null, so callers skip positioning and layer
            // changes.
            if (obj == null)
            {
                D.error("War list want instantiat a null object at : " + path);
                return null;
            }
            else
            {
                return GameObject.Instantiate(AssetManager.Instance.HandyLoad(path, null) as GameObject);
            }
        }

        return null;
    }

    private void ResetTargetPosition(GameObject go, float targetOffset)
    {
        if (go == null)
        {
            return;
        }

        // Moves the parent, the prefab root, and keeps its x and z, so only the height changes.
        go.transform.parent.localPosition
            = new Vector3(go.transform.parent.localPosition.x, targetOffset, go.transform.parent.localPosition.z);
    }

    private void ResetTargetScale(GameObject go, float targetScale, float targetParticleScale)
    {
        if (go == null)
        {
            return;
        }

        go.transform.localScale = new Vector3(targetScale, targetScale, targetScale);

        // Each ParticleScaler under the object gets the particle scale and is told to scale its
        // game object too.
        var particles = go.GetComponentsInChildren<ParticleScaler>();
        foreach (var particle in particles)
        {
            if (particle != null)
            {
                particle.particleScale = targetParticleScale;
                particle.alsoScaleGameobject = true;
            }
        }
    }
}
