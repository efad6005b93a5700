/*
 * One row of the quick-search list. SetData stores a search result and the tab index. UpdateUI
 * fills the icon, name and K/X/Y coordinates. OnGotoClick moves the map to the result and
 * highlights its tile. When the tile is not loaded yet, the highlight waits for the map's
 * OnEnterKingdomBlock event, and OnGotoLocationOver removes itself from that event before reading
 * the tile.
 */
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class QuickSearchItemRenderer : MonoBehaviour
{
	private DB.QuickSearchResultDB m_SearchedItem;

	public GameObject m_MonsterIcon;

	public GameObject m_GveIcon;

	public UILabel m_ItemName;

	public UILabel m_K;

	public UILabel m_X;

	public UILabel m_Y;

	public Icon m_Icon0;

	public Icon m_Icon1;

	private int selectedTabIndex;

	public DB.QuickSearchResultDB SearchedItem
	{
		get
		{
			return m_SearchedItem;
		}
	}

	public void SetData(int selectedIndex, DB.QuickSearchResultDB results)
	{
		m_SearchedItem = results;
		selectedTabIndex = selectedIndex;
		UpdateUI();
	}

	public void UpdateUI()
	{
		if (m_SearchedItem != null)
		{
			// Only tab 0 with an Encounter result uses the monster config. If that config entry is
			// missing, the icon and name are left as they were. Every other case shows the camp
			// icon and the localized "gve_tile_name".
			if (selectedTabIndex == 0 && m_SearchedItem.resource_type == (int)TileType.Encounter)
			{
				WorldEncounterData monst = ConfigManager.inst.DB_WorldEncount.GetData(m_SearchedItem.resource_id);
				if (monst != null)
				{
					IconData data3 = new IconData(monst.MonsterImage);
					m_Icon0.FeedData(data3);
					m_MonsterIcon.SetActive(true);
					m_ItemName.text = string.Format("Lv.{0} {1}", monst.level, monst.Name);
				}
			}
			else
			{
				IconData data = new IconData("Texture/Daily_reward/tiles_monstercamp2");
				m_Icon1.FeedData(data);
				m_GveIcon.SetActive(true);
				m_ItemName.text = string.Format("Lv.{0} {1}", m_SearchedItem.resource_level, ScriptLocalization.Get("gve_tile_name", true));
			}
			m_K.text = m_SearchedItem.location.K.ToString();
			m_X.text = m_SearchedItem.location.X.ToString();
			m_Y.text = m_SearchedItem.location.Y.ToString();
		}
	}

	public void OnGotoClick()
	{
		UIManager.inst.CloseAllPopup();
		TileData tile = PVPMapData.MapData.GetReferenceAt(m_SearchedItem.location);
		// A block refresh is requested when the map has no tile there or the tile holds a
		// different resource than the search found.
		if (tile == null || (tile != null && tile.ResourceId != m_SearchedItem.resource_id))
		{
			Utils.RefreshBlock(m_SearchedItem.location);
		}
		// With no tile, the handler is subscribed before moving, so the highlight runs once the
		// block arrives. With a tile, the highlight runs at once.
		if (tile == null)
		{
			PVPMapData.MapData.OnEnterKingdomBlock += OnGotoLocationOver;
			PVPSystem.Instance.Map.GotoLocation(m_SearchedItem.location);
		}
		else
		{
			PVPSystem.Instance.Map.GotoLocation(m_SearchedItem.location);
			OnGotoLocationOver();
		}
	}

	public void OnGotoLocationOver()
	{
		// Removing the handler first makes it run once per click. On the direct path the removal
		// does nothing.
		PVPMapData.MapData.OnEnterKingdomBlock -= OnGotoLocationOver;
		TileData tile = PVPMapData.MapData.GetReferenceAt(m_SearchedItem.location);
		Vector3 position;
		Vector3 scale;
		// GveCamp highlights are moved half a tile lower on y and doubled in x and y. Other tiles
		// use the tile position and unit scale. Both offset z by -150.
		if (m_SearchedItem.resource_type == (int)TileType.GveCamp)
		{
			position = new Vector3(tile.Position.x, tile.Position.y - PVPMapData.MapData.PixelsPerTile.y * 0.5f, tile.Position.z - 150f);
			scale = new Vector3(2f, 2f, 1f);
		}
		else
		{
			position = new Vector3(tile.Position.x, tile.Position.y, tile.Position.z - 150f);
			scale = Vector3.one;
		}
		PVPSystem.Instance.Map.ShowHighlight(position, scale);
	}
}
