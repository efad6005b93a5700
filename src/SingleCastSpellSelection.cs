/*
 * Holds the spell and map tile chosen for casting and, when the cast is confirmed, sends the
 * matching server request. Temple skills target tile coordinates after kingdom and target checks;
 * king skills target the tile owner's id.
 */
using System.Collections;
using UnityEngine;
using I2.Loc;
using UI;

public class SingleCastSpellSelection : MonoBehaviour {
	TempleSkillInfo m_TempleSkillInfo = null;
    KingSkillInfo m_KingSkillInfo = null;
	TileData m_TileData = null;

	public void SetData(TempleSkillInfo skillInfo, TileData tileData)
	{
		m_TempleSkillInfo = skillInfo;
		m_TileData = tileData;
    }

    public void SetData(KingSkillInfo skillInfo, TileData tileData)
    {
        m_KingSkillInfo = skillInfo;
        m_TileData = tileData;
    }

    public void OnCastSpell()
	{
		// The two checks run independently, and each SetData overload sets only its own skill
		// field.
		if(m_TempleSkillInfo != null)
		{
			CastTempleSkill();
		}

        if(m_KingSkillInfo != null)
        {
            CastKingSkill();
        }
	}

	void CastTempleSkill()
	{
		// Casting is refused on tiles outside the player's own kingdom.
		if (m_TileData.Location.K != PlayerData.inst.userData.world_id)
		{
			UIManager.inst.toast.Show (ScriptLocalization.Get ("toast_spell_other_kingdom_forbidden", true), null);
			return;
		}

		string message = string.Empty;
		// CanSpellToTargetTile writes a localization key into message when the tile is not a valid
		// target, and that key is shown as a toast.
		if(!Utils.CanSpellToTargetTile(m_TempleSkillInfo, m_TileData, ref message))
		{
            UIManager.inst.toast.Show(ScriptLocalization.Get(message, true), null);
			return;
		}

		Hashtable targetPara = new Hashtable ();
		targetPara ["x"] = m_TileData.Location.X;
		targetPara ["y"] = m_TileData.Location.Y;

		Hashtable para = new Hashtable ();
		para ["config_id"] = m_TempleSkillInfo.internalId;
		para ["target"] = targetPara;

		MessageHub.inst.GetPortByAction ("AllianceTemple:castSpell").SendRequest (para, delegate (bool ret, object data) {
			if (ret)
			{
				PVPSystem.Instance.Map.EnterNormalMode();
				// The cast sound plays only for skills whose NeedDonation is 0.
				if (m_TempleSkillInfo.NeedDonation == 0)
					AudioManager.Instance.PlaySound("sfx_alliance_altar_cast_spell", false);
			}
		}, true);
	}

	void CastKingSkill()
    {
        Hashtable targetPara = new Hashtable();
        // King skills target the owner of the tile rather than its coordinates.
        targetPara["target_uid"] = m_TileData.OwnerID;

        Hashtable para = new Hashtable();
        para["skill_id"] = m_KingSkillInfo.internalId;
        para["params"] = targetPara;
        MessageHub.inst.GetPortByAction("king:castKingSkill").SendRequest(para, delegate (bool ret, object data) {
            if (ret)
            {
                PVPSystem.Instance.Map.EnterNormalMode();
            }
        }, true);
    }
}
