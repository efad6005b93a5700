/*
 * Shows the icon and a targeting hint while the player picks a target for a single-target spell.
 * It accepts either a temple skill or a king skill and keeps whichever was given so callers can
 * read it back. Closing returns the world map to normal mode.
 */
using UnityEngine;
using I2.Loc;
using DB;

public class SingleCastSpellDialog : MonoBehaviour {
    public UITexture m_SkillIcon;
    public UILabel m_SkillTip;

    TempleSkillInfo m_TempleSkillInfo = null;
    KingSkillInfo m_KingSkillInfo = null;

	public void SetData(TempleSkillInfo skillInfo)
	{
		if (skillInfo == null)
		{
			return;
		}

		m_TempleSkillInfo = skillInfo;
		
		// Hint precedence: the enemy-altar target type first, then area skills covering more than
		// one tile, then harmful versus helpful.
		if(skillInfo.TargetType == "ops_alliance_temple")
		{
			m_SkillTip.text = ScriptLocalization.Get("alliance_altar_cast_spell_choose_enemy_altar_desc", true);
		}
		else if(skillInfo.TargetArea > 1)
		{
			m_SkillTip.text = ScriptLocalization.Get("alliance_altar_cast_spell_choose_area_desc", true);
		}
		else
		{
			if(skillInfo.IsHarmfull == 1)
			{
				m_SkillTip.text = ScriptLocalization.Get("alliance_altar_cast_spell_choose_enemy_desc", true);
			}
			else
			{
                m_SkillTip.text = ScriptLocalization.Get("alliance_altar_cast_spell_choose_ally_desc", true);
			}
		}

        BuilderFactory.Instance.HandyBuild(m_SkillIcon, m_TempleSkillInfo.IconPath, null, true, false, string.Empty);
	}

	public TempleSkillInfo GetTempleSkill()
	{
		return m_TempleSkillInfo;
	}

    public void SetData(KingSkillInfo skillInfo)
    {
        if(skillInfo == null)
        {
            return;
        }

        m_KingSkillInfo = skillInfo;

        // Only harmful king skills set a hint; otherwise the label keeps its earlier text.
        if(skillInfo.IsHarmful)
            m_SkillTip.text = ScriptLocalization.Get("alliance_altar_cast_spell_choose_enemy_desc", true);
        BuilderFactory.Instance.HandyBuild(m_SkillIcon, m_KingSkillInfo.ImagePath, null, true, false, string.Empty);
    }

    public KingSkillInfo GetKingSkill()
    {
        return m_KingSkillInfo;
    }


	public void OnClosePressed()
	{
		PVPSystem.Instance.Map.EnterNormalMode();
	}
}
