/*
 * Controls the effects on a wonder tower tile. It keeps the peace shield matched to the tile's
 * tower data and plays an attack effect when a wonder_tower_attack message names this tile's
 * resource id. The effect is spawned under the child named Holo and takes the shield's sorting
 * layer. Depending on the tower id, it is either rotated in place or moved to the wonder tile's
 * world position. Awake and OnDestroy add and remove the message handler.
 */
using System;
using System.Collections;
using UnityEngine;

public class WonderTowerVFX : MonoBehaviour, IConstructionController
{
	private const string vfx1path = "Prefab/VFX/fx_wonder_attack_new";

	private const string vfx2path = "Prefab/VFX/fx_wonder_attack_fire";

	public RendererSortingLayerIdModifier m_PeaceShield;

	private TileData m_TileData;

	/// <summary>
	/// Id from the last matching attack message; PlayAttackEffect reads it when it runs, delayed
	/// calls included.
	/// </summary>
	private long towerid;

	public void OnInitialize()
	{
		MessageHub.inst.GetPortByAction("wonder_tower_attack").AddEvent(new Action<object>(this.OnWonderTowerAttack));
	}

	public void OnFinalize()
	{
		MessageHub.inst.GetPortByAction("wonder_tower_attack").RemoveEvent(new Action<object>(this.OnWonderTowerAttack));
	}

	public void UpdateUI(TileData tile)
	{
		this.m_TileData = tile;
		if (this.m_TileData != null && this.m_TileData.WonderTowerData != null && this.m_PeaceShield)
		{
			this.m_PeaceShield.gameObject.SetActive(this.m_TileData.WonderTowerData.CanShowPeaceShield);
		}
	}

	private void Awake()
	{
		this.OnInitialize();
	}

	private void OnDestroy()
	{
		this.OnFinalize();
	}

	public void Reset()
	{
		if (this.m_PeaceShield)
		{
			this.m_PeaceShield.gameObject.SetActive(false);
		}
	}

	public void SetSortingLayerID(int sortingLayerID)
	{
		if (this.m_PeaceShield)
		{
			this.m_PeaceShield.SortingLayerName = SortingLayer.IDToName(sortingLayerID);
		}
	}

	private void OnWonderTowerAttack(object data)
	{
		// Messages that arrive before UpdateUI has supplied a tile are dropped.
		if (this.m_TileData == null)
		{
			return;
		}
		Hashtable attackData = data as Hashtable;
		if (attackData != null && attackData.ContainsKey("tower_id"))
		{
			long attackerId = Utils.TryParseLong(attackData, "tower_id");
			// Every tower instance gets each message, and only the one whose tile resource id
			// matches reacts.
			if (attackerId == this.m_TileData.ResourceId)
			{
				this.towerid = attackerId;
				this.PlayAttackEffect();
				// Ids 2 and 4 play the effect three times: at once, after 0.8 seconds and after 2
				// seconds.
				if (this.towerid == 2L || this.towerid == 4L)
				{
					Utils.ExecuteInSecs(0.8f, new Action(this.PlayAttackEffect));
					Utils.ExecuteInSecs(2f, new Action(this.PlayAttackEffect));
				}
			}
		}
	}

	private void PlayAttackEffect()
	{
		// An inactive object skips the effect, including delayed calls that run after it was
		// deactivated.
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		// The wonder location is moved into this tile's kingdom so that the target is the wonder
		// in the same kingdom.
		Coordinate wonderLocation = WonderUtils.GetWonderLocation();
		wonderLocation.K = this.m_TileData.Location.K;
		TileData wonderTile = PVPMapData.MapData.GetTileAt(wonderLocation);
		// Returns without an effect while the wonder tile has no loaded asset to aim at.
		if (null == wonderTile.TileView.TileAsset)
		{
			return;
		}
		Vector3 position = wonderTile.TileView.TileAsset.transform.position;
		string vfxPath = "Prefab/VFX/fx_wonder_attack_new";
		// Ids 2 and 4 use the second effect path and its matching sound, and every other id uses
		// the first pair.
		if (this.towerid == 2L || this.towerid == 4L)
		{
			AudioManager.Instance.PlaySound("sfx_kingdom_miniwonder_fire_attack", false);
			vfxPath = "Prefab/VFX/fx_wonder_attack_fire";
		}
		else
		{
			AudioManager.Instance.PlaySound("sfx_kingdom_miniwonder_lightning_attack", false);
		}
		long vfx_id = VfxManager.Instance.CreateAndPlay(vfxPath, base.transform.FindChild("Holo"));
		GameObject vfx = VfxManager.Instance.Get(vfx_id).gameObject;
		RendererSortingLayerIdModifier sortingModifier = vfx.GetComponent<RendererSortingLayerIdModifier>();
		if (this.m_PeaceShield)
		{
			sortingModifier.SortingLayerName = this.m_PeaceShield.SortingLayerName;
		}
		// Ids 1 and 3 rotate the effect by +90 and -90 degrees about x, ids 2 and 4 send it to the
		// wonder, and any other id leaves it as spawned.
		switch (this.towerid)
		{
		case 1L:
			vfx.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
			return;
		case 2L:
			this.Hit(vfx, position);
			return;
		case 3L:
			vfx.transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
			return;
		case 4L:
			this.Hit(vfx, position);
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Uses iTween to move the object in world space to the target over 0.6 seconds at constant
	/// speed.
	/// </summary>
	private void Hit(GameObject go, Vector3 tarpos)
	{
		Hashtable args = iTween.Hash(new object[]
		{
			"position",
			tarpos,
			"time",
			0.6,
			"easetype",
			iTween.EaseType.linear,
			"islocal",
			false
		});
		iTween.MoveTo(go, args);
	}
}
