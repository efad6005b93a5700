/*
 * A map banner for kingdom boss tiles that, after the base banner update, looks up the boss config
 * and shows its level and localized name.
 */
using UnityEngine;

public class PVPKingdomBossBanner : SpriteBanner
{
	[SerializeField]
	protected TextMesh m_bossName;

	[SerializeField]
	protected TextMesh m_bossLevel;

	[SerializeField]
	protected UISpriteMesh m_circle;

	[SerializeField]
	protected TextMesh m_progressDesc;

	[SerializeField]
	protected UISpriteMeshProgressBar m_troopProgressBar;

	public override void UpdateUI(TileData tile)
	{
		base.UpdateUI(tile);
		DB.KingdomBossData kingdomBossData = tile.KingdomBossData;
		// Tiles without boss data, or with a config id that has no entry, keep what the base
		// update set.
		if (kingdomBossData != null)
		{
			KingdomBossStaticInfo item = ConfigManager.inst.DB_KingdomBoss.GetItem(kingdomBossData.configId);
			if (item != null)
			{
				this.m_bossName.text = string.Concat(new object[]
				{
					Utils.XLAT("id_lv"),
					item.BossLevel,
					" ",
					item.LocalName
				});
				// The circle and the troop bar are hidden whenever a boss config is found.
				this.m_circle.gameObject.SetActive(false);
				this.m_troopProgressBar.gameObject.SetActive(false);
			}
		}
	}
}
