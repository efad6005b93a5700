/*
 * Controls the effects on the wonder tile itself. It keeps the peace shield and the golden sword
 * matched to the tile's wonder data and plays a hit effect for each wonder_tower_attack message.
 * The handler does not filter by tile, so each active instance reacts to every tower id. The hit
 * is spawned under the child named VFX and takes the shield's sorting layer.
 */
using System;
using System.Collections;
using UnityEngine;

public class WonderVFX : MonoBehaviour, IConstructionController
{
	private const string vfx1path = "Prefab/VFX/fx_wonder_hit_new";

	private const string vfx2path = "Prefab/VFX/fx_wonder_hit_fire";

	public RendererSortingLayerIdModifier m_PeaceShield;

	public GameObject m_GoldenSword;

	public GameObject m_hit0;

	public GameObject m_hit1;

	private TileData m_TileData;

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
		if (this.m_TileData != null && this.m_TileData.WonderData != null)
		{
			if (this.m_PeaceShield)
			{
				this.m_PeaceShield.gameObject.SetActive(this.m_TileData.WonderData.CanShowPeaceShield);
			}
			if (this.m_GoldenSword)
			{
				this.m_GoldenSword.SetActive(this.m_TileData.WonderData.CanShowGoldenSword);
			}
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

	/// <summary>
	/// Hides both objects; UpdateUI shows them again from the wonder data.
	/// </summary>
	public void Reset()
	{
		if (this.m_PeaceShield)
		{
			this.m_PeaceShield.gameObject.SetActive(false);
		}
		if (this.m_GoldenSword)
		{
			this.m_GoldenSword.SetActive(false);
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
		Hashtable attackData = data as Hashtable;
		if (attackData != null && attackData.ContainsKey("tower_id"))
		{
			long towerid = Utils.TryParseLong(attackData, "tower_id");
			this.PlayAttackEffect(towerid);
		}
	}

	private void PlayAttackEffect(long towerid)
	{
		// An inactive wonder skips both the sound and the effect.
		if (!base.gameObject.activeSelf)
		{
			return;
		}
		string vfxPath = "Prefab/VFX/fx_wonder_hit_new";
		// Ids 2 and 4 use the second effect path and its matching sound, and every other id uses
		// the first pair.
		if (towerid == 2L || towerid == 4L)
		{
			AudioManager.Instance.PlaySound("sfx_kingdom_wonder_fire_receive", false);
			vfxPath = "Prefab/VFX/fx_wonder_hit_fire";
		}
		else
		{
			AudioManager.Instance.PlaySound("sfx_kingdom_wonder_lightning_receive", false);
		}
		long vfx_id = VfxManager.Instance.CreateAndPlay(vfxPath, base.transform.FindChild("VFX"));
		GameObject vfxObject = VfxManager.Instance.Get(vfx_id).gameObject;
		RendererSortingLayerIdModifier sortingModifier = vfxObject.GetComponent<RendererSortingLayerIdModifier>();
		// The hit draws on the shield's sorting layer whenever a shield is assigned.
		if (this.m_PeaceShield)
		{
			sortingModifier.SortingLayerName = this.m_PeaceShield.SortingLayerName;
		}
	}
}
