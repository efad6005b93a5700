/*
 * Describes a mini wonder map tile and offers actions on it. OnOpen stores the TileData, and
 * OnShow reads the wonder's config by the tile's ResourceId. OnShow uses the player's city level
 * to enable the buttons, fills the owner panel, and chooses which action buttons appear. It then
 * rebuilds the player and alliance benefit lists. Each rebuild destroys the rows it created last
 * time, instantiates new rows from a template, and repositions the tables at the end of the frame.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;
using DB;

public class PopupTileInfoMiniWonder : Dialog
{
	public class Parameter : DialogParameter
	{
		public TileData tileData;
	}

	public GameObject m_PlayerPanel;
	public UILabel m_MiniWonderName;
	public UILabel m_Detail;
	public UILabel m_Qualification;
	public UILabel m_AllianceName;
	public UILabel m_UserName;
	public AllianceSymbol m_AllianceSymbol;
	public UIButton m_ProfileButton;

	public UIButton m_AttackButton;
	public UIButton m_ScoutButton;
	public UIButton m_RecallButton;
	public UISprite m_MiniWonderIcon;
	public UIGrid m_Grid;
	public UIScrollView m_ScrollView;
	public UITable m_Benefit;
	public UITable m_BenefitForPlayer;
	public UITable m_BenefitForAlliance;

	/// <summary>
	/// Template row cloned once per displayed benefit.
	/// </summary>
	public GameObject m_BenefitRenderer;

	private TileData m_TileData;

	/// <summary>
	/// Track the rows this dialog created so the next rebuild can destroy them.
	/// </summary>
	private List<BenefitItemRenderer> m_ForPlayerList = new List<BenefitItemRenderer>();
	private List<BenefitItemRenderer> m_ForAllianceList = new List<BenefitItemRenderer>();

	public void OnCloseClicked()
	{
		UIManager.inst.CloseDlg();
	}

	public void OnScout()
	{
		PVPSystem.Instance.Controller.OpenScoutDlg(m_TileData.Location);
	}

	public void OnAttack()
	{
		PVPSystem.Instance.Controller.AttackMiniWonder(m_TileData.Location);
	}

	public void OnRecall()
	{
		// Recalls the march stationed on the tile, then closes the popup.
		GameEngine.Instance.marchSystem.Recall(m_TileData.MarchID);
		UIManager.inst.CloseDlg();
	}

	public void OnProfile()
	{
		// The player's own tile opens their own profile, and any other owner opens the detail
		// profile for that uid.
		if (m_TileData.OwnerID == PlayerData.inst.uid)
		{
			UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlg",
				null, true, true, true);
		}
		else
		{
			UIManager.inst.OpenDlg("PlayerProfile/PlayerProfileDlgDetail",
				new PlayerProfileDlgDetail.Parameter()
				{
					uid = m_TileData.OwnerID
				}, true, true, true);
		}
	}

	private void UpdateBenefitPanel(MiniWonderData miniWonderData)
	{
		UpdateBenefitForPlayer(miniWonderData);
		UpdateBenefitForAlliance(miniWonderData);

		// Layout waits until the end of the frame, after the new rows are added, so all three
		// tables position the final rows before the scroll view resets.
		Utils.ExecuteAtTheEndOfFrame(() =>
		{
			m_BenefitForPlayer.Reposition();
			m_BenefitForAlliance.Reposition();
			m_Benefit.Reposition();

			m_ScrollView.ResetPosition();
		});
	}

	private void UpdateBenefitForPlayer(MiniWonderData miniWonderData)
	{
		//Destroy old data
		foreach (BenefitItemRenderer item in m_ForPlayerList)
		{
			// Destroy takes effect later in the frame, so the row is unparented at once to remove
			// it from the table's children straight away.
			item.transform.parent = null;
			GameObject.Destroy(item.gameObject);
		}
		m_ForPlayerList.Clear();

		int count = 0;
		// BenefitId and BenefitValue are read by the same index, so the value array must be at
		// least as long. Ids with no property definition are skipped.
		for (int i = 0; i < miniWonderData.BenefitId.Length; i++)
		{
			int propertyConfigId = miniWonderData.BenefitId[i];
			double value = miniWonderData.BenefitValue[i];

			PropertyDefinition pd = ConfigManager.inst.DB_Properties[propertyConfigId];
			if (pd != null)
			{
				count++;
				GameObject go = InstantiateBenefitRenderer(m_BenefitForPlayer.transform);
				BenefitItemRenderer benefitItem = go.GetComponent<BenefitItemRenderer>();
				m_ForPlayerList.Add(benefitItem);
				benefitItem.SetData(value, pd, pd.IsNegative, BenefitItemRenderer.DESC_COLOR, BenefitItemRenderer.DESC_COLOR, BenefitItemRenderer.DESC_COLOR);
			}
		}
		// A section with no valid benefits is hidden entirely.
		m_BenefitForPlayer.gameObject.SetActive(count > 0);
	}

	private void UpdateBenefitForAlliance(MiniWonderData miniWonderData)
	{
		//Destroy old data
		foreach (BenefitItemRenderer item in m_ForAllianceList)
		{
			item.transform.parent = null;
			GameObject.Destroy(item.gameObject);
		}
		m_ForAllianceList.Clear();

		int count = 0;
		for (int i = 0; i < miniWonderData.AllianceBenefitId.Length; i++)
		{
			int propertyConfigId = miniWonderData.AllianceBenefitId[i];
			double value = miniWonderData.AllianceBenefitValue[i];

			PropertyDefinition pd = ConfigManager.inst.DB_Properties[propertyConfigId];
			if (pd != null)
			{
				count++;
				GameObject go = InstantiateBenefitRenderer(m_BenefitForAlliance.transform);
				BenefitItemRenderer benefitItem = go.GetComponent<BenefitItemRenderer>();
				m_ForAllianceList.Add(benefitItem);
				benefitItem.SetData(value, pd, pd.IsNegative, BenefitItemRenderer.DESC_COLOR, BenefitItemRenderer.DESC_COLOR, BenefitItemRenderer.DESC_COLOR);
			}
		}
		m_BenefitForAlliance.gameObject.SetActive(count > 0);
	}

	/// <summary>
	/// Clones the template active under the given table and resets its local transform, leaving
	/// placement to the table's Reposition.
	/// </summary>
	private GameObject InstantiateBenefitRenderer(Transform parent)
	{
		GameObject go = GameObject.Instantiate<GameObject>(m_BenefitRenderer);
		go.SetActive(true);
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		return go;
	}

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);

		Parameter param = orgParam as Parameter;
		m_TileData = param.tileData;
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		var wonderConfig = ConfigManager.inst.DB_MiniWonder.GetData(m_TileData.ResourceId);
		// Actions need a city level inside the wonder's range. With a range of 5–10, a level 12
		// city disables attack, scout and recall and shows the requirement text.
		var hasQualification = wonderConfig.MinCityLevel <= PlayerData.inst.playerCityData.level && PlayerData.inst.playerCityData.level <= wonderConfig.MaxCityLevel;
		m_AttackButton.isEnabled = hasQualification;
		m_ScoutButton.isEnabled = hasQualification;
		m_RecallButton.isEnabled = hasQualification;
		m_Qualification.gameObject.SetActive(!hasQualification);
		m_Qualification.text = string.Format(Utils.XLAT("miniwonder_lv1_requirement"), wonderConfig.MinCityLevel, wonderConfig.MaxCityLevel);

		// The description key uses only the first 14 characters of the ID, so the ID must be at
		// least that long.
		m_Detail.text = I2.Loc.ScriptLocalization.Get(wonderConfig.ID.Substring(0, 14) + "_description");//Each miniwonder has the same description
		m_MiniWonderName.text = I2.Loc.ScriptLocalization.Get(wonderConfig.ID + "_name");
		m_MiniWonderIcon.spriteName = wonderConfig.Prefab;

		// Owner id 0 marks an unowned wonder: only attack is offered, and the description replaces
		// the player panel.
		if (m_TileData.OwnerID == 0)
		{
			m_Detail.gameObject.SetActive(true);
			m_ProfileButton.gameObject.SetActive(false);
			m_PlayerPanel.SetActive(false);
			m_AttackButton.gameObject.SetActive(true);
			m_ScoutButton.gameObject.SetActive(false);
			m_RecallButton.gameObject.SetActive(false);
		}
		else
		{
			m_Detail.gameObject.SetActive(false);
			m_ProfileButton.gameObject.SetActive(true);
			m_PlayerPanel.SetActive(true);

			AllianceData alliance = DBManager.inst.DB_Alliance.Get(m_TileData.AllianceID);
			UserData playerData = DBManager.inst.DB_User.Get(m_TileData.OwnerID);
			if (alliance != null)
			{
				m_AllianceName.text = string.Format("[{0}]{1}", alliance.allianceAcronym, alliance.allianceName);
				m_AllianceSymbol.gameObject.SetActive(true);
				m_AllianceSymbol.SetSymbols(alliance.allianceSymbolCode);
			}
			else
			{
				m_AllianceName.text = "NO ALLIANCE";
				m_AllianceSymbol.gameObject.SetActive(false);
			}
			m_UserName.text = playerData != null ? playerData.userName : string.Empty;

			// If the tile's alliance differs from the player's, attack and scout are offered. When
			// both alliance ids are 0, the tile counts as the same alliance.
			if (m_TileData.AllianceID != PlayerData.inst.allianceId)
			{
				m_AttackButton.gameObject.SetActive(true);
				m_ScoutButton.gameObject.SetActive(true);
				m_RecallButton.gameObject.SetActive(false);
			}
			else
			{
				// hasMarch means this player owns the tile. An unaligned player facing another
				// unaligned owner gets attack and scout, while the owner gets only recall.
				bool hasMarch = m_TileData.OwnerID == PlayerData.inst.uid;
				if (PlayerData.inst.allianceId != 0)//Has an alliance
				{
					m_AttackButton.gameObject.SetActive(false);
					m_ScoutButton.gameObject.SetActive(false);
				}
				else
				{
					m_AttackButton.gameObject.SetActive(!hasMarch);
					m_ScoutButton.gameObject.SetActive(!hasMarch);
				}
				m_RecallButton.gameObject.SetActive(hasMarch);
			}
		}
		// Relays out the action buttons after their visibility changed.
		m_Grid.Reposition();

		UpdateBenefitPanel(wonderConfig);
	}
}
