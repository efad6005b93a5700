/*
 * Manages how one map tile appears in the PVP world view: it spawns the tile's prefab, banner and
 * indicator asynchronously, keeps their sorting layer in step with the viewport, and plays or
 * stops per-slot visual effects. Show starts any missing spawns and refreshes sorting. Each load
 * callback clears its pending request, positions the object and then applies UI and sorting.
 * UpdateVFX and the kingdom-border logic drive the effect slots, whose handles live in
 * m_VFXHandles indexed by VisualEffect. Hide destroys everything, cancels pending requests and
 * resets the state so a later Show rebuilds the tile from scratch.
 */
using UnityEngine;
using System;
using System.Linq;

public class PVPTile : ISortingLayerCalculator
{
	private const string SMOKE_EFFECT = "Prefab/VFX/fx_smoke";
	private const string FIRE_EFFECT = "Prefab/VFX/fx_shibai_fire";
	private const string BORDER_HORIZIONAL_EFFECT = "Prefab/VFX/fx_border_fire_horizional";
	private const string BORDER_VERTICAL_EFFECT = "Prefab/VFX/fx_border_fire_vertical";
	private const string PEACE_SHIELD_EFFECT = "Prefab/VFX/fx_shield";
	private const string PEACE_SHIELD_ALERT_EFFECT = "Prefab/VFX/fx_shield_fan";
	private const string PEACE_SHIELD_ALERT_READY_EFFECT = "Prefab/VFX/fx_shield_bei";

	/// <summary>
	/// Slot indexes into m_VFXHandles and m_VFXPaths, so the order of these values must match both
	/// arrays; COUNT equals the seven real slots.
	/// </summary>
	private enum VisualEffect
	{
		SMOKE,
		FIRE,
		BORDER_HORIZIONAL,
		BORDER_VERTICAL,
		PEACE_SHIELD,
		ALERT,
		ALERT_READY,
		COUNT
	}

	/// <summary>
	/// Source of position, type, level and map container for everything this tile builds;
	/// GenerateOnDemand does nothing while it is null.
	/// </summary>
	private TileData m_TileData;

	private PVETile m_TileAsset;
	private SpriteBanner m_Banner;
	private SpriteIndicator m_Indicator;
	/// <summary>
	/// A non-null request means a spawn is in flight; GenerateOnDemand checks it so a second Show
	/// before the callback arrives does not spawn a duplicate.
	/// </summary>
	private PrefabSpawnRequestEx m_TileAssetRequest;
	private PrefabSpawnRequestEx m_BannerRequest;
	private PrefabSpawnRequestEx m_IndicatorRequest;
	/// <summary>
	/// Index into SORTING_LAYER_NAMES/IDS computed from the viewport; 0 maps to "Default" and 1
	/// maps to "Layer0".
	/// </summary>
	private int m_SortingLayerIndex = 0;
	/// <summary>
	/// One handle per VisualEffect slot, with -1 meaning nothing is playing; StopCurrentEffect and
	/// PlayEffect keep this sentinel.
	/// </summary>
	private long[] m_VFXHandles = new long[] { -1L, -1L, -1L, -1L, -1L, -1L, -1L };
	/// <summary>
	/// Last city state and shield job ids that were applied, so UpdateVFX restarts effects only
	/// when the city data differs from these.
	/// </summary>
	private DB.CityData.State m_CurrentState = DB.CityData.State.normal;
	private long m_PeaceShieldJobId = 0L;
	private long m_AlertShieldJobId = 0L;

	public PVPTile(TileData tileData)
	{
		m_TileData = tileData;
	}

	public PVETile TileAsset
	{
		get { return m_TileAsset; }
	}

	/// <summary>
	/// Spawning comes first; the sorting updates then act only on pieces that already exist, and
	/// pieces still loading get sorted in their own load callbacks.
	/// </summary>
	public void Show()
	{
		GenerateOnDemand();

		UpdateSortingLayerIndex();
		UpdateSortingLayerAsset();
		UpdateSortingLayerBanner();
		UpdateSortingLayerIndicator();
		UpdateSortingLayerVFX();
	}

	public TileData TileData
	{
		get { return m_TileData; }
	}

	/// <summary>
	/// Loaded objects are destroyed and pending requests are flagged cancel and forgotten, so a
	/// later GenerateOnDemand sees both fields as null and spawns again.
	/// </summary>
	public void Hide()
	{
		if (m_Banner != null)
		{
			PrefabManagerEx.Instance.Destroy(m_Banner.gameObject);
			m_Banner = null;
		}
		if (m_Indicator != null)
		{
			PrefabManagerEx.Instance.Destroy(m_Indicator.gameObject);
			m_Indicator = null;
		}
		if (m_TileAsset != null)
		{
			PrefabManagerEx.Instance.Destroy(m_TileAsset.gameObject);
			m_TileAsset = null;
		}

		if (m_BannerRequest != null)
		{
			m_BannerRequest.cancel = true;
			m_BannerRequest = null;
		}
		if (m_IndicatorRequest != null)
		{
			m_IndicatorRequest.cancel = true;
			m_IndicatorRequest = null;
		}
		if (m_TileAssetRequest != null)
		{
			m_TileAssetRequest.cancel = true;
			m_TileAssetRequest = null;
		}

		// Every slot is stopped, including the border effects, because their parent tile asset has
		// just been destroyed.
		StopCurrentEffect(VisualEffect.SMOKE);
		StopCurrentEffect(VisualEffect.FIRE);
		StopCurrentEffect(VisualEffect.BORDER_HORIZIONAL);
		StopCurrentEffect(VisualEffect.BORDER_VERTICAL);
		StopCurrentEffect(VisualEffect.PEACE_SHIELD);
		StopCurrentEffect(VisualEffect.ALERT);
		StopCurrentEffect(VisualEffect.ALERT_READY);

		// Resetting to normal and zero job ids makes the next UpdateVFX compare against defaults,
		// so a city with a shield, fire or smoke gets its effect played again.
		m_SortingLayerIndex = 0;
		m_CurrentState = DB.CityData.State.normal;
		m_PeaceShieldJobId = 0L;
		m_AlertShieldJobId = 0L;
	}

	/// <summary>
	/// This and the three attacker/kill methods below forward the call to every MonsterAnimEvent
	/// under the tile asset, inactive ones included; they do nothing until the asset has loaded.
	/// </summary>
	public void ResetMonster()
	{
		if (m_TileAsset != null)
		{
			var monsters = m_TileAsset.GetComponentsInChildren<MonsterAnimEvent>(true);
			for (var i = 0; i < monsters.Length; i++)
			{
				monsters[i].Reset();
			}
		}
	}

	public void AddAttacker(long marchId)
	{
		if (m_TileAsset != null)
		{
			var monsters = m_TileAsset.GetComponentsInChildren<MonsterAnimEvent>(true);
			for (var i = 0; i < monsters.Length; i++)
			{
				monsters[i].AddAttacker(marchId);
			}
		}
	}

	public void RemoveAttacker(long marchId)
	{
		if (m_TileAsset != null)
		{
			var monsters = m_TileAsset.GetComponentsInChildren<MonsterAnimEvent>(true);
			for (var i = 0; i < monsters.Length; i++)
			{
				monsters[i].RemoveAttacker(marchId);
			}
		}
	}

	public void Kill()
	{
		if (m_TileAsset != null)
		{
			var monsters = m_TileAsset.GetComponentsInChildren<MonsterAnimEvent>(true);
			for (var i = 0; i < monsters.Length; i++)
			{
				monsters[i].Kill();
			}
		}
	}

	public void UpdateUI()
	{
		UpdateBannerUI();
		UpdateIndicatorUI();
		UpdateTileAssetUI();
	}

    /// <summary>
    /// Keeps at most one Twinkler on the tile asset. The first switch removes a Twinkler whose mode
    /// does not match the one its state keeps (DARK for SpellAbleFalse, NORMAL for SpellAbleTrue)
    /// or any Twinkler for SpellAbleNone; the second switch adds one when none is left.
    /// </summary>
    protected void UpdateSpellAbleUI()
    {
        if (m_TileAsset != null)
        {
            var twinkler = m_TileAsset.GetComponent<Twinkler>();

            switch (m_TileData.CurrentSpellAbleState)
            {
                case TileData.SpellAbleState.SpellAbleNone:
                    // The bool cast uses Unity's object test, so a missing or destroyed component
                    // reads as false.
                    if ((bool)twinkler)
                    {
                        // DestroyImmediate rather than Destroy, so the second switch's !twinkler
                        // check already sees the component as gone in this same call.
                        UnityEngine.Object.DestroyImmediate(twinkler);
                    }
                    break;
                case TileData.SpellAbleState.SpellAbleFalse:
                    if ((bool)twinkler && twinkler.CurrentMode != Twinkler.Mode.DARK)
                    {
                        UnityEngine.Object.DestroyImmediate(twinkler);
                    }
                    break;
                case TileData.SpellAbleState.SpellAbleTrue:
                    if ((bool)twinkler && twinkler.CurrentMode != Twinkler.Mode.NORMAL)
                        UnityEngine.Object.DestroyImmediate(twinkler);
                    break;
            }

            switch (m_TileData.CurrentSpellAbleState)
            {
                case TileData.SpellAbleState.SpellAbleNone:
                    break;
                case TileData.SpellAbleState.SpellAbleFalse:
                    if (!twinkler)
                    {
                        twinkler = m_TileAsset.gameObject.AddComponent<Twinkler>();
                        twinkler.Twinkle(Twinkler.Mode.DARK);
                    }
                    break;
                case TileData.SpellAbleState.SpellAbleTrue:
                    if (!twinkler)
                    {
                        twinkler = m_TileAsset.gameObject.AddComponent<Twinkler>();
                        twinkler.Twinkle(Twinkler.Mode.LOOP);
                    }
                    break;
            }
        }
    }

	/// <summary>
	/// Only city tiles with a city record get effects here; other tiles keep whatever the border
	/// logic set.
	/// </summary>
	public void UpdateVFX()
	{
		if (m_TileAsset != null && m_TileData != null)
		{
			if (m_TileData.TileType == TileType.City)
			{
				var cityData = DB.DBManager.inst.DB_City.Get(m_TileData.CityID);
				if (cityData != null)
				{
					// A peace shield has priority over fire and smoke, so all three are stopped
					// and at most one is played. The check avoids restarting the effect on every
					// call while nothing has changed.
					if (cityData.state != m_CurrentState || m_PeaceShieldJobId != cityData.peaceShieldJobId)
					{
						m_CurrentState = cityData.state;
						m_PeaceShieldJobId = cityData.peaceShieldJobId;
						StopCurrentEffect(VisualEffect.PEACE_SHIELD);
						StopCurrentEffect(VisualEffect.SMOKE);
						StopCurrentEffect(VisualEffect.FIRE);
						if (cityData.peaceShieldJobId != 0L)
						{
							PlayEffect(VisualEffect.PEACE_SHIELD, m_TileAsset.transform);
						}
						else if (cityData.state == DB.CityData.State.onfire)
						{
							PlayEffect(VisualEffect.FIRE, m_TileAsset.transform);
						}
						else if (cityData.state == DB.CityData.State.smoke)
						{
							PlayEffect(VisualEffect.SMOKE, m_TileAsset.transform);
						}
					}

					// Alert effects are driven only by a change of alert job id; when the new id
					// is 0 both alert effects are stopped and nothing is played.
					if (m_AlertShieldJobId != cityData.alertShieldJobId)
					{
						StopCurrentEffect(VisualEffect.ALERT);
						StopCurrentEffect(VisualEffect.ALERT_READY);
						m_AlertShieldJobId = cityData.alertShieldJobId;
						if (m_AlertShieldJobId != 0L)
						{
							// Example: start time 1000 and server time 990 give delta 10, so the
							// ready effect plays now and the alert effect replaces it after 10. A
							// start time that has already passed plays the alert directly.
							var delta = cityData.alertShieldStartTime - NetServerTime.inst.ServerTimestamp;
							if (delta > 0)
							{
								PlayEffect(VisualEffect.ALERT_READY, m_TileAsset.transform);
								Utils.ExecuteInSecs(delta, () =>
								{
									// Skips the switch when the alert job id has been reset to 0
									// in the meantime, for example by Hide or by an update with no
									// alert job.
									if (m_AlertShieldJobId != 0L)
									{
										StopCurrentEffect(VisualEffect.ALERT);
										StopCurrentEffect(VisualEffect.ALERT_READY);
										PlayEffect(VisualEffect.ALERT, m_TileAsset.transform);
										UpdateSortingLayerVFX();
									}
								});
							}
							else
							{
								PlayEffect(VisualEffect.ALERT, m_TileAsset.transform);
							}
						}
					}

					// Newly played effects start with their own layer, so they are moved onto the
					// tile's current sorting layer.
					UpdateSortingLayerVFX();
				}
			}
		}
	}

	/// <summary>
	/// A piece is requested only when it is neither loaded nor pending. When a generator returns
	/// null, no request is stored and the next Show tries again.
	/// </summary>
	private void GenerateOnDemand()
	{
		if (m_TileData == null)
		{
			return;
		}

		// First generate tile asset.
		if (m_TileAsset == null && m_TileAssetRequest == null)
		{
			m_TileAssetRequest = GenerateTileAsset(m_TileData, OnTileAssetLoaded);
		}
		// Then generate sprite banner.
		if (m_Banner == null && m_BannerRequest == null && SpriteBanner.CanHaveBanner(m_TileData.TileType) && !m_TileData.UseReference)
		{
			// Banner and indicator share the Bannar parent. Both are skipped for reference tiles,
			// which GenerateTileAsset draws as a blank terrain prefab.
			m_BannerRequest = GenerateTileAssetByName(GetBannerSpriteName(m_TileData.TileType, m_TileData.Level), PVPSystem.Instance.Map.Bannar, OnBannerLoaded);
		}
		// Then generate sprite indicator
		if (m_Indicator == null && m_IndicatorRequest == null && ResSpriteIndicator.CanHaveIndicator(m_TileData) && !m_TileData.UseReference)
		{
			m_IndicatorRequest = GenerateTileAssetByName("PVPSpriteIndicator", PVPSystem.Instance.Map.Bannar, OnIndicatorLoaded);
		}
	}

	/// <summary>
	/// Clears the pending request first, so a failed spawn (null go) leaves both fields null and
	/// allows a retry.
	/// </summary>
	private void OnBannerLoaded(GameObject go,object userData)
	{
		m_BannerRequest = null;
		if (go)
		{
			go.transform.localPosition = m_TileData.Position;
			go.transform.localScale = Vector3.one;
			m_Banner = go.GetComponent<SpriteBanner>();
			UpdateBannerUI();
			UpdateSortingLayerBanner();
		}
	}

	private void UpdateBannerUI()
	{
		if (m_Banner != null)
		{
			m_Banner.UpdateUI(m_TileData);
		}
	}

	private void OnIndicatorLoaded(GameObject go, object userData)
	{
		m_IndicatorRequest = null;
		if (go)
		{
			go.transform.localPosition = m_TileData.Position;
			go.transform.localScale = Vector3.one;
			m_Indicator = go.GetComponent<SpriteIndicator>();
			UpdateIndicatorUI();
			UpdateSortingLayerIndicator();
		}
	}

	private void UpdateIndicatorUI()
	{
		if (m_Indicator != null)
		{
			m_Indicator.UpdateUI(m_TileData);
		}
	}

	/// <summary>
	/// Runs when the tile prefab arrives. The userData type decides which monster model, if any, to
	/// build, and then effects, sorting and UI are applied in order.
	/// </summary>
	private void OnTileAssetLoaded(GameObject go, object userData)
	{
		m_TileAssetRequest = null;
		if (go)
		{
			go.transform.localPosition = m_TileData.Position;
			go.transform.localScale = Vector3.one;

			m_TileAsset = go.GetComponent<PVETile>();

			// For monsters.
			var encounterData = userData as WorldEncounterData;
			if (encounterData != null)
			{
				// Takes the first PVEMonsterTile among the children, inactive ones included, of
				// the monster prefab.
				var monsterTile = go.GetComponentsInChildren< PVEMonsterTile >( true )[0];
				monsterTile.CreateModel( encounterData.type, null, null);
			}

            //For active festival visit npc monster.
            FestivalVisitInfo festivalVisitInfo = userData as FestivalVisitInfo;
            if (festivalVisitInfo != null)
            {
                var monsterTile = go.GetComponentsInChildren<PVEMonsterTile>(true)[0];
                monsterTile.CreateModel(festivalVisitInfo.type, null, null);
            }
			// For world boss
			var worldBossData = userData as DB.WorldBossData;
			if (worldBossData != null)
			{
				var worldBossInfo = ConfigManager.inst.DB_WorldBoss.GetData(worldBossData.configId);
				if (worldBossInfo != null)
				{
					var boss = go.GetComponentsInChildren<PVEMonsterTile>(true)[0];
					boss.CreateModel(worldBossInfo.Type, null, null);
				}
			}
			// For kingdom boss
			var kingdomBossData = userData as DB.KingdomBossData;
			if (kingdomBossData != null)
			{
				var kingdomBossInfo = ConfigManager.inst.DB_KingdomBoss.GetItem(kingdomBossData.configId);
				if (kingdomBossInfo != null)
				{
					var boss = go.GetComponentsInChildren<PVEMonsterTile>(true)[0];
					boss.CreateModel(kingdomBossInfo.Type, null, null);
				}
			}

			// Border effects are parented to the tile asset, so they can only be created once it
			// exists.
			GenerageKingdomBorderVisualEffects();
			// The sorting index must be computed before UpdateVFX, because UpdateVFX copies
			// m_SortingLayerIndex onto every effect.
			UpdateSortingLayerIndex();
			UpdateSortingLayerAsset();
			UpdateVFX();
			UpdateTileAssetUI();

			// For city.
			if (m_TileAsset.GetTileType() == TileType.City)
			{
				// City prefabs carry an "FX" child that is switched on here only once the city has
				// loaded.
				var vfx = go.transform.Find("FX");
				if (null != vfx)
					vfx.gameObject.SetActive(true);
			}
		}
	}

	private void UpdateTileAssetUI()
	{
		if (m_TileAsset != null)
		{
			m_TileAsset.UpdateUI(m_TileData);
		}

        // Runs even when the asset is absent; UpdateSpellAbleUI does its own null check.
        UpdateSpellAbleUI();
	}

	/// <summary>
	/// A tile in row 0 or column 0 always gets the matching border at its default position.
	/// Otherwise the border is drawn when the neighbouring world tile below or to the right has no
	/// active kingdom, and is stopped when that neighbour is active.
	/// </summary>
	private void GenerageKingdomBorderVisualEffects()
	{
		WorldCoordinate worldLocation = m_TileData.WorldLocation;

		if(m_TileData.Location.Y == 0)
			PlayEffect(VisualEffect.BORDER_HORIZIONAL, m_TileAsset.transform);
		else if (ShouldDrawBottomBorder(worldLocation))
		{
			PlayEffect(VisualEffect.BORDER_HORIZIONAL, m_TileAsset.transform);
			var vfx = GetVfx(VisualEffect.BORDER_HORIZIONAL);
			if (vfx != null)
			{
				Vector3 pos = vfx.gameObject.transform.localPosition;
				// Moves the horizontal border by x -150 and y -75 from its spawned local position;
				// the vertical border below moves by the opposite amounts, +150 and +75.
				pos.x -= 150;
				pos.y -= 0.5f * 150;
				vfx.gameObject.transform.localPosition = pos;
			}
        }
		else
		{
			StopCurrentEffect(VisualEffect.BORDER_HORIZIONAL);
		}

		if(m_TileData.Location.X == 0)
			PlayEffect(VisualEffect.BORDER_VERTICAL, m_TileAsset.transform);
		else if (ShouldDrawRightBorder(worldLocation))
		{
			PlayEffect(VisualEffect.BORDER_VERTICAL, m_TileAsset.transform);
			var vfx = GetVfx(VisualEffect.BORDER_VERTICAL);
			if (vfx != null)
			{
				Vector3 pos = vfx.gameObject.transform.localPosition;
				pos.x += 150;
				pos.y += 0.5f * 150;
				vfx.gameObject.transform.localPosition = pos;
			}
        }
		else
		{
			StopCurrentEffect(VisualEffect.BORDER_VERTICAL);
		}

		UpdateSortingLayerVFX();
	}

	/// <summary>
	/// Checks the world tile at X+1; ShouldDrawBottomBorder checks Y+1. An active kingdom there
	/// means no border is drawn.
	/// </summary>
	private bool ShouldDrawRightBorder(WorldCoordinate worldLocation)
	{
		worldLocation.X++;
		return !m_TileData.Container.MapData.IsKingdomActiveAt(worldLocation);
	}

	private bool ShouldDrawBottomBorder(WorldCoordinate worldLocation)
	{
		worldLocation.Y++;
		return !m_TileData.Container.MapData.IsKingdomActiveAt(worldLocation);
	}

	/// <summary>
	/// Returns whatever VfxManager reports for the slot's handle, including for the -1 sentinel.
	/// </summary>
	private IVfx GetVfx(VisualEffect slot)
	{
		return VfxManager.Instance.GetVfxByGuid(m_VFXHandles[(int)slot]);
	}

	/// <summary>
	/// Keeps the previous index while the asset or data is missing, because the asset's ySize is
	/// part of the calculation.
	/// </summary>
	private void UpdateSortingLayerIndex()
	{
		if (m_TileAsset != null && m_TileData != null)
		{
			m_SortingLayerIndex = CalculateSortingLayerIndex(m_TileData.Container.Viewport, m_TileData.Position.y,
				m_TileAsset.ySize, m_TileData.Container.MapData);
		}
	}

	/// <summary>
	/// Recomputes the index on each call, so callers get a layer that matches the current viewport
	/// rather than the one from the last Show.
	/// </summary>
	public int GetSortingLayerID()
	{
		UpdateSortingLayerIndex();
		return GetSortingLayerID(m_SortingLayerIndex);
	}

	public string GetSortingLayerName()
	{
		UpdateSortingLayerIndex();
		return GetSortingLayerName(m_SortingLayerIndex);
	}

	private void UpdateSortingLayerVFX()
	{
		for (var i = 0; i < m_VFXHandles.Length; i++)
		{
			var vfx = VfxManager.Instance.GetVfxByGuid(m_VFXHandles[i]);
			if (vfx != null && vfx.IsAlive)
			{
				// Only the first RendererSortingLayerIdModifier found in each effect receives the
				// layer name.
				var modifier = vfx.gameObject.GetComponentInChildren<RendererSortingLayerIdModifier>();
				if (modifier != null)
				{
					modifier.SortingLayerName = GetSortingLayerName(m_SortingLayerIndex);
				}
			}
		}
	}

	private void UpdateSortingLayerAsset()
	{
		if (m_TileAsset)
		{
            // Passes this tile as the ISortingLayerCalculator, so the asset can query
            // GetSortingLayerID or GetSortingLayerName itself.
            m_TileAsset.SetSortingLayerID(this);
		}
	}

	private void UpdateSortingLayerBanner()
	{
		if (m_Banner)
			m_Banner.SetSortingLayerID(this);
	}

	private void UpdateSortingLayerIndicator()
	{
		if (m_Indicator)
			m_Indicator.SetSortingLayerID(this);
	}

	private string GetBannerSpriteName(TileType type, long level)
	{
		switch (type)
		{
			case TileType.City:
				return "PVPCityBanner";
			case TileType.Resource1:
			case TileType.Resource2:
			case TileType.Resource3:
			case TileType.Resource4:
				return "PVPResourceBanner";
			case TileType.PitMine:
				// Example: a level 3 pit mine uses "PVPResourceBanner" and level 4 or higher uses
				// "PVPSupperPitMineBanner", the same level 4 threshold GenerateTileAsset uses for
				// the prefab.
				return level < 4 ? "PVPResourceBanner" : "PVPSupperPitMineBanner";
			case TileType.Camp:
				return "PVPCampBanner";
			case TileType.Encounter:
			case TileType.GveCamp:
			case TileType.EventVisitNPC:
				return "PVPEncounterBanner";
			case TileType.AllianceFortress:
				return "PVPFortressBanner";
			case TileType.AllianceWarehouse:
				return "PVPStoreHouseBanner";
			case TileType.AllianceSuperMine:
				return "PVPSuperMineBanner";
			case TileType.AlliancePortal:
				return "PVPPortalBanner";
			case TileType.AllianceHospital:
				return "PVPHospitalBanner";
			case TileType.AllianceValhalla:
				return "PVPAvlhallaBanner";
			case TileType.AllianceTemple:
				return "PVPTempleBanner";
			case TileType.KingdomBoss:
				return "PVPKingdomBossBanner";
			case TileType.WorldBoss:
				return "PVPWorldBossBanner";
			case TileType.Wonder:
				return "PVPWonderBanner";
			case TileType.WonderTower:
				return "PVPWonderTowerBanner";
			case TileType.Digsite:
				return "PVPDigsiteBanner";
			default:
				return string.Empty;
		}
	}

	/// <summary>
	/// Chooses the prefab name and parent transform from the tile type. Types without a branch, and
	/// a City with no city record, fall through to the TileID lookup under the map root.
	/// </summary>
	private PrefabSpawnRequestEx GenerateTileAsset(TileData tile, PrefabSpawnRequestCallback callback)
	{
		if (!PVPSystem.Instance.IsAvailable)
		{
			return null;
		}

		if (tile.UseReference)
		{
			return GenerateTileAssetByName("tiles_blank", PVPSystem.Instance.Map.Terrains, callback);
		}

		var tileType = tile.TileType;
		// Relies on enum order: any type whose value is at or above Wonder takes this branch
		// before the later checks. The prefab comes from the map's DefaultAssets keyed by type,
		// with "tiles_unknown" when the entry is missing or empty.
		if (tileType >= TileType.Wonder)
		{
			string prefabName = string.Empty;
			m_TileData.Container.MapData.DefaultAssets.TryGetValue((int)tileType, out prefabName);
			prefabName = string.IsNullOrEmpty(prefabName) ? "tiles_unknown" : prefabName;
			return GenerateTileAssetByName(prefabName, PVPSystem.Instance.Map.Wonders, callback);				
		}
		else if (tileType == TileType.Encounter)
		{
			// Monster-like tiles pass their config or DB record as userData, which
			// OnTileAssetLoaded uses to choose and build the model.
			var encounterData = ConfigManager.inst.DB_WorldEncount.GetData(tile.ResourceId);
			if (encounterData != null)
			{
				return GenerateTileAssetByName("MONSTER_TEST_0", PVPSystem.Instance.Map.Monsters, callback, encounterData);
			}
			return null;
		}
		else if (tileType == TileType.WorldBoss)
		{
			var worldBossData = DB.DBManager.inst.DB_WorldBossDB.Get(tile.ResourceId);
			if (worldBossData != null)
			{
				return GenerateTileAssetByName("WORLD_BOSS", PVPSystem.Instance.Map.Monsters, callback, worldBossData);
			}
			return null;
		}
		else if (tileType == TileType.KingdomBoss)
		{
			var kingdomBoss = DB.DBManager.inst.DB_KingdomBossDB.Get(tile.ResourceId);
			if (kingdomBoss != null)
			{
				return GenerateTileAssetByName("WORLD_BOSS", PVPSystem.Instance.Map.Monsters, callback, kingdomBoss);
			}
			return null;
		}
		else if (tileType == TileType.EventVisitNPC)
		{
			var info = ConfigManager.inst.DB_FestivalVisit.GetData(tile.ResourceId);
			if (info != null)
			{
				return GenerateTileAssetByName("MONSTER_TEST_0", PVPSystem.Instance.Map.Monsters, callback, info);
			}
			return null;
		}
        else if (tileType == TileType.GveCamp)
        {
			return GenerateTileAssetByName("tiles_gve_camp", PVPSystem.Instance.Map.Wonders, callback);
        }
        else if (tileType == TileType.Digsite)
        {
			return GenerateTileAssetByName("tiles_digsite", PVPSystem.Instance.Map.Resources, callback);
		}
		else if (tileType == TileType.City)
		{
			var cityData = DB.DBManager.inst.DB_City.Get(tile.CityID);
			if (cityData != null)
			{
				// Stronghold level n uses prefab n-1, clamped to the array. Example: with 5 names,
				// level 1 gives 0, level 0 gives 0, and level 9 gives min(8, 4) = 4.
				int castleLevel = (int)Math.Min(Math.Max(0, cityData.buildings.level_stronghold - 1), MapUtils.CityPrefabNames.Length - 1);
				return GenerateTileAssetByName(MapUtils.CityPrefabNames[castleLevel], PVPSystem.Instance.Map.Cities, callback);
			}
		}
		else if (tileType == TileType.AllianceFortress)
		{
			var config = ConfigManager.inst.DB_AllianceBuildings.Get(tile.FortressData.ConfigId);
			return GenerateTileAssetByName(MapUtils.GetAllianceBuildingPrefab(config.type), PVPSystem.Instance.Map.Fortress, callback);
		}
		else if (tileType == TileType.AllianceWarehouse)
		{
			return GenerateTileAssetByName(MapUtils.GetAllianceBuildingPrefab((int)AllianceBuildingInfo.Type.WAREHOUSE), PVPSystem.Instance.Map.Fortress, callback);
		}
		else if (tileType == TileType.AlliancePortal)
		{
			return GenerateTileAssetByName(MapUtils.GetAllianceBuildingPrefab((int)AllianceBuildingInfo.Type.PORTAL), PVPSystem.Instance.Map.Fortress, callback);
		}
		else if (tileType == TileType.AllianceHospital)
		{
			return GenerateTileAssetByName(MapUtils.GetAllianceBuildingPrefab((int)AllianceBuildingInfo.Type.HOSPITAL), PVPSystem.Instance.Map.Fortress, callback);
		}
		else if (tileType == TileType.AllianceTemple)
		{
			return GenerateTileAssetByName(MapUtils.GetAllianceBuildingPrefab((int)AllianceBuildingInfo.Type.FALLENKNIGHT), PVPSystem.Instance.Map.Fortress, callback);
		}
		else if (tileType == TileType.AllianceValhalla)
		{
			return GenerateTileAssetByName(MapUtils.GetAllianceBuildingPrefab((int)AllianceBuildingInfo.Type.VALHALLA_KING_BUILDING), PVPSystem.Instance.Map.Fortress, callback);
		}
		else if (tileType == TileType.AllianceSuperMine)
		{
			if (tile.SuperMineData != null)
			{
				var config = ConfigManager.inst.DB_AllianceBuildings.Get(tile.SuperMineData.ConfigId);
				return GenerateTileAssetByName(MapUtils.GetAllianceBuildingPrefab(config.type), PVPSystem.Instance.Map.Fortress, callback);
			}
			return null;
		}
		else if (tileType == TileType.Resource1)
		{
			return GenerateTileAssetByName("tiles_farm_l1_01", PVPSystem.Instance.Map.Resources, callback);
		}
		else if (tileType == TileType.Resource2)
		{
			return GenerateTileAssetByName("tiles_lumber_l1_01", PVPSystem.Instance.Map.Resources, callback);
		}
		else if (tileType == TileType.Resource3)
		{
			return GenerateTileAssetByName("tiles_mine_l1_01", PVPSystem.Instance.Map.Resources, callback);
		}
		else if (tileType == TileType.Resource4)
		{
			return GenerateTileAssetByName("tiles_house_l1_01", PVPSystem.Instance.Map.Resources, callback);
		}
		else if (tileType == TileType.PitMine)
		{
			return tile.Level < 4 ? GenerateTileAssetByName("tiles_pit_mine", PVPSystem.Instance.Map.Resources, callback) :
				GenerateTileAssetByName("tiles_pit_supper_mine", PVPSystem.Instance.Map.Resources, callback);
		}
		else if (tileType == TileType.Camp)
		{
			return GenerateTileAssetByName("tiles_enemycroop_camp", PVPSystem.Instance.Map.Resources, callback);
		}
		else if (tileType == TileType.StaticTerrain || tileType == TileType.Mountain || tileType == TileType.WonderTree)
		{
			return GenerateTileAssetByTileID(tile.TileID, PVPSystem.Instance.Map.Terrains, callback);
		}
		else if (tileType == TileType.Terrain)
		{
			// With the environment setting off, decorative terrain is replaced by the blank tile,
			// while StaticTerrain, Mountain and WonderTree above still use their own tileset
			// prefabs.
			if (!SettingManager.Instance.IsEnvironmentOff)
				return GenerateTileAssetByTileID(tile.TileID, PVPSystem.Instance.Map.Terrains, callback);
			else
				return GenerateTileAssetByName("tiles_blank", PVPSystem.Instance.Map.Terrains, callback);
		}
		else if (tileType == TileType.Water)
		{
			return GenerateTileAssetByTileID(tile.TileID, PVPSystem.Instance.Map.Water, callback);
		}

		return GenerateTileAssetByTileID(tile.TileID, PVPSystem.Instance.Map.transform, callback);
	}

	/// <summary>
	/// Resolves the prefab name through the map tileset; an unknown tile id spawns nothing and
	/// returns null.
	/// </summary>
	private PrefabSpawnRequestEx GenerateTileAssetByTileID(long tileID, Transform parent, PrefabSpawnRequestCallback callback, object userData = null)
	{
		if (!PVPSystem.Instance.IsAvailable || PVPSystem.Instance.Map == null)
		{
			return null;
		}

		TileDefinition tileDefinition = null;
		m_TileData.Container.MapData.Tileset.TryGetValue(tileID, out tileDefinition);
		if (tileDefinition != null)
		{
			return PrefabManagerEx.Instance.SpawnAsync(tileDefinition.PrefabName, parent, callback, userData);
		}

		return null;
	}

	private static PrefabSpawnRequestEx GenerateTileAssetByName(string name, Transform parent, PrefabSpawnRequestCallback callback, object userData = null)
	{
		return PrefabManagerEx.Instance.SpawnAsync(name, parent, callback, userData);
	}

	/// <summary>
	/// Stops the slot first, so each slot holds at most one live effect and replaying never leaks
	/// the earlier handle.
	/// </summary>
	private void PlayEffect(VisualEffect slot, Transform parent)
	{
		StopCurrentEffect(slot);
		m_VFXHandles[(int)slot] = VfxManager.Instance.CreateAndPlay(m_VFXPaths[(int)slot], parent);
	}

	private void StopCurrentEffect(VisualEffect effect)
	{
		if (m_VFXHandles[(int)effect] != -1)
		{
			VfxManager.Instance.Delete(m_VFXHandles[(int)effect]);
			m_VFXHandles[(int)effect] = -1;
		}
	}

	/// <summary>
	/// Converts a tile's world y into a sorting index in steps of half a tile, measured from the
	/// viewport edge and offset by the asset's height. Example: PixelsPerTile.y 128 gives half 64;
	/// viewport.y -1000 gives a 1000; position.y -1200 gives py 1200; ySize 1 gives b =
	/// 1200-1000-64+64 = 200; 200/64+0.5 = 3.625 truncates to 3, which is "Layer2".
	/// </summary>
	public static int CalculateSortingLayerIndex(Rect viewport, float py, float ySize, DynamicMapData mapData)
	{
		py = -py; // * Note that in viewport, +Y : north, -Y : south! *

		float TILE_HALF_Y_SIZE = 0.5f * mapData.PixelsPerTile.y;

		float a = -viewport.y;
		float b = py - a - TILE_HALF_Y_SIZE + ySize * TILE_HALF_Y_SIZE;

		// Adding 0.5 before the int cast rounds non-negative values to the nearest step; results
		// outside the table are mapped to index 0 by the lookups below.
		return (int)(b / TILE_HALF_Y_SIZE + 0.5f);
	}

	/// <summary>
	/// 33 names: "Default" at index 0, then "Layer0" to "Layer31" at indexes 1 to 32.
	/// </summary>
	private static string[] SORTING_LAYER_NAMES =
{
			"Default",
			"Layer0", "Layer1", "Layer2", "Layer3", "Layer4", "Layer5", "Layer6", "Layer7",
			"Layer8", "Layer9", "Layer10", "Layer11", "Layer12", "Layer13", "Layer14", "Layer15",
			"Layer16", "Layer17", "Layer18", "Layer19", "Layer20", "Layer21", "Layer22", "Layer23",
			"Layer24", "Layer25", "Layer26", "Layer27", "Layer28", "Layer29", "Layer30", "Layer31"
		};

	private static int[] SORTING_LAYER_IDS;

	private static int SORTING_LAYER_COUNT;

	/// <summary>
	/// Resolves every name to Unity's sorting layer id once, so per-frame lookups are only array
	/// reads.
	/// </summary>
	static PVPTile()
	{
		SORTING_LAYER_COUNT = SORTING_LAYER_NAMES.Length;
		SORTING_LAYER_IDS = new int[SORTING_LAYER_COUNT];
		for (int i = 0; i < SORTING_LAYER_COUNT; i++)
		{
			SORTING_LAYER_IDS[i] = SortingLayer.NameToID(SORTING_LAYER_NAMES[i]);
		}
	}

	/// <summary>
	/// An out-of-range index returns 0, while GetSortingLayerName falls back to "Default".
	/// </summary>
	public static int GetSortingLayerID(int sortingLayerIndex)
	{
		return (0 <= sortingLayerIndex && sortingLayerIndex < SORTING_LAYER_COUNT) ?
			SORTING_LAYER_IDS[sortingLayerIndex] : 0;
	}

	public static string GetSortingLayerName(int sortingLayerIndex)
	{
		return (0 <= sortingLayerIndex && sortingLayerIndex < SORTING_LAYER_COUNT) ?
			SORTING_LAYER_NAMES[sortingLayerIndex] : SORTING_LAYER_NAMES[0];
	}

	/// <summary>
	/// Prefab paths in VisualEffect order; PlayEffect indexes this array with the slot number.
	/// </summary>
	private static string[] m_VFXPaths = new string[]
	{
		SMOKE_EFFECT, FIRE_EFFECT, BORDER_HORIZIONAL_EFFECT, BORDER_VERTICAL_EFFECT,
		PEACE_SHIELD_EFFECT, PEACE_SHIELD_ALERT_EFFECT, PEACE_SHIELD_ALERT_READY_EFFECT,
	};
}
