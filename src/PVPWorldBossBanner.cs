/*
 * Fills the world boss banner with the boss name and level from config, then places the circle
 * beside the name.
 */
using UnityEngine;

public class PVPWorldBossBanner : SpriteBanner
{
	[SerializeField]
	protected TextMesh m_bossName;

	[SerializeField]
	protected TextMesh m_bossLevel;

	[SerializeField]
	protected UISpriteMesh m_circle;

	public override void UpdateUI(TileData tile)
	{
		base.UpdateUI(tile);
		DB.WorldBossData worldBossData = tile.WorldBossData;
		if (worldBossData != null)
		{
			WorldBossStaticInfo data = ConfigManager.inst.DB_WorldBoss.GetData(worldBossData.configId);
			if (data != null)
			{
				m_bossName.text = data.LocalName;
				m_bossLevel.text = data.Level.ToString();
			}
			// The circle goes to the name's left edge, converted into the name's local space and
			// moved left by half the circle's width; this happens even when no config entry was
			// found.
			if ((bool)m_bossName)
			{
				Bounds bounds = m_bossName.GetComponent<Renderer>().bounds;
				Vector3 vector = new Vector3(bounds.min.x, bounds.center.y, bounds.center.z);
				vector = m_bossName.transform.InverseTransformPoint(vector);
				vector.x -= 0.5f * m_circle.width;
				m_circle.transform.localPosition = vector;
			}
		}
	}
}
