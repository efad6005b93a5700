/*
 * Shows one tendency skill level row with the dragon level required, the points required and the
 * bonus, where a bonus fraction of 0.5 displays as 50%.
 */
using UnityEngine;
using UI;

public class DragonTendencySkillLevelRenderer : MonoBehaviour
{
	public UILabel  m_DragonLevelRequirement;
	public UILabel 	m_Bonus;
	public UILabel 	m_PointRequirement;

	public void SetData(int dragonLevelRequirement, int pointRequirement, float bonus)
	{
		m_DragonLevelRequirement.text = dragonLevelRequirement.ToString();
		m_Bonus.text = (bonus * 100.0f) + "%"; 
		m_PointRequirement.text = pointRequirement.ToString();
	}
}
