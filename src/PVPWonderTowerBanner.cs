/*
 * Draws the name banner over a wonder tower tile: owner name with alliance tag, alliance symbol, a
 * marker for foreign or pit owners, a mega defense label, and a name color based on the owner's
 * relation to the local player. UpdateUI sets everything from the tile and keeps that tile. While
 * the banner is enabled, the Oscillator second event redraws the mega defense label from the kept
 * tile.
 */
using DB;
using UnityEngine;

public class PVPWonderTowerBanner : SpriteBanner
{
	public PVPAllianceSymbol m_Symbol;
	public GameObject m_RootNode;
	public GameObject m_Knife;

	[SerializeField]
	protected GameObject m_super;

	[SerializeField]
	protected TextMesh m_superLabel;

	protected TileData m_tileData;

	private static Color playerColor = new Color(1f, 1f, 0.6862745f, 1f);

	private static Color enemyColor = Color.red;

	private static Color allyColor = new Color(0.36862746f, 0.9764706f, 0.9764706f, 1f);

	private static Color neutralColor = Color.white;

	public override void UpdateUI(TileData tile)
	{
		base.UpdateUI(tile);
		m_tileData = tile;
		// The whole banner root is hidden for unowned tiles, whose OwnerID is 0.
		m_RootNode.SetActive(tile.OwnerID != 0);
		string allianceAcronym = string.Empty;
		DB.AllianceData allianceData = DBManager.inst.DB_Alliance.Get(tile.AllianceID);
		if (allianceData != null)
		{
			allianceAcronym = string.Format("({0})", allianceData.allianceAcronym);
			m_Symbol.gameObject.SetActive(true);
			m_Symbol.SetSymbols(allianceData.allianceSymbolCode);
		}
		else
		{
			m_Symbol.gameObject.SetActive(false);
		}
		DB.UserData userData = tile.UserData;
		string userName = string.Empty;
		if (userData != null)
		{
			userName = userData.userName;
			// Foreign owners other than the local player, and pit users, get the world id
			// appended; Bob in world 12 with tag ABC reads (ABC)Bob.k12.
			if ((userData.IsForeigner && tile.OwnerID != PlayerData.inst.uid) || userData.IsPit)
			{
				userName = userName + ".k" + userData.world_id;
			}
		}
		Name = allianceAcronym + userName;
		// Unlike the suffix, the knife also shows on the local player's own tile when that user is
		// foreign.
		m_Knife.SetActive(userData != null && (userData.IsForeigner || userData.IsPit));
		UpdateNameColor(tile);
		UpdateSuper(tile);
		if (m_NameRenderer)
		{
			// The name's world bounds are converted into the label's local space, and then the
			// symbol is placed 50 units left of the left edge and the knife 50 units right of the
			// right edge.
			Bounds bounds = m_NameRenderer.bounds;
			Vector3 symbolPos = new Vector3(bounds.min.x, bounds.center.y, bounds.center.z);
			symbolPos = m_NameLabel.transform.InverseTransformPoint(symbolPos);
			symbolPos.x -= 50f;
			m_Symbol.transform.localPosition = symbolPos;
			Vector3 knifePos = new Vector3(bounds.max.x, bounds.center.y, bounds.center.z);
			knifePos = m_NameLabel.transform.InverseTransformPoint(knifePos);
			knifePos.x += 50f;
			m_Knife.transform.localPosition = knifePos;
		}
	}

	private void UpdateSuper(TileData tile)
	{
		// The tile is null until the first UpdateUI, so ticks before then do nothing.
		if (tile == null)
		{
			return;
		}
		if (m_super != null)
		{
			m_super.gameObject.SetActive(true);
			int remainTime = SuperDefendPayload.Instance.GetRemainTime(tile, false);
			// The label is shown only while mega defense time remains.
			if (remainTime > 0)
			{
				m_superLabel.text = Utils.XLAT("march_mega_defense_in_progress_name");
			}
			else
			{
				m_super.gameObject.SetActive(false);
			}
		}
	}

	public void OnEnable()
	{
		Oscillator.Instance.secondEvent += SecondTick;
	}

	protected void SecondTick(int delta)
	{
		UpdateSuper(m_tileData);
	}

	public void OnDisable()
	{
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= SecondTick;
		}
	}

	private void UpdateNameColor(TileData tile)
	{
		// The player's own tile comes first. The same-alliance check runs only when the local
		// player has an alliance. Otherwise foreign owners get the enemy color and everyone else
		// the neutral one.
		if (tile.OwnerID == PlayerData.inst.uid)
		{
			m_NameLabel.color = playerColor;
			return;
		}
		DB.AllianceData allianceData = PlayerData.inst.allianceData;
		if (allianceData != null)
		{
			if (tile.AllianceID == PlayerData.inst.allianceId)
			{
				m_NameLabel.color = allyColor;
				return;
			}
			DB.UserData userData = tile.UserData;
			m_NameLabel.color = ((userData != null && userData.IsForeigner) ? enemyColor : neutralColor);
		}
		else
		{
			DB.UserData userData = tile.UserData;
			m_NameLabel.color = ((userData != null && userData.IsForeigner) ? enemyColor : neutralColor);
		}
	}
}
