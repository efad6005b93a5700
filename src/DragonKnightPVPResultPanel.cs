/*
 * Fills one player's line of a PVP result. It shows the player's portrait and name, with an
 * alliance prefix when there is one. It shows the win, loss or draw text and color, then the
 * knight's gender-based portrait, a title image chosen from the score, the localized name, the
 * level, and the damage and healing totals.
 */
using UnityEngine;
using DB;

public class DragonKnightPVPResultPanel : MonoBehaviour 
{
    public UITexture m_UserIcon;
    public UILabel m_UserName;
    public UILabel m_Result;
    public UITexture m_DKIcon;
    public UITexture m_DKTitle;
    public UILabel m_DKName;
    public UILabel m_Level;
    public UILabel m_Damage;
    public UILabel m_Heal;

    #region Public Methods

    public void SetData(UserData userData, AllianceData allianceData, DragonKnightData dkData, int damage, int heal, long score, int win)
    {
        CustomIconLoader.Instance.requestCustomIcon(m_UserIcon, userData.PortraitIconPath, userData.Icon);
        LordTitlePayload.Instance.ApplyUserAvator(m_UserIcon, userData.LordTitle, 2);

        // With an alliance, the name reads "[acronym]name", for example "[XYZ]Player". Without
        // one, the plain user name is shown.
        if(allianceData != null)
        {
            m_UserName.text = string.Format("[{0}]{1}", allianceData.allianceAcronym, userData.userName);
        }
        else
        {
            m_UserName.text = userData.userName;
        }

        // Win and loss use the same colors as the up and down colors in
        // DragonKnightPVPBenefitRenderer. Any value other than the three constants leaves m_Result
        // unchanged.
        switch(win)
        {
            case BattleManager.BATTLE_RESULT_LOST:
                m_Result.text = Utils.XLAT("dragon_knight_pvp_fail");
                m_Result.color = new Color32(0xFF, 0x26, 0x10, 0xFF);
                break;
            case BattleManager.BATTLE_RESULT_WIN:
                m_Result.text = Utils.XLAT("dragon_knight_pvp_success");
                m_Result.color = new Color32(0x43, 0xE0, 0x24, 0xFF);
                break;
            case BattleManager.BATTLE_RESULT_DRAW:
                m_Result.text = Utils.XLAT("dragon_knight_pvp_draw");
                m_Result.color = Color.grey;
                break;
        }
        
        // Chooses the male or female portrait texture from the knight's gender.
        var path = dkData.Gender == DragonKnightGender.Male ? "dk_portrait_male" : "dk_portrait_female";
        BuilderFactory.Instance.HandyBuild(m_DKIcon, "Texture/DragonKnight/Portrait/" + path, null, true, true, string.Empty);
        // The title image comes from the arena title table and is chosen by score.
        BuilderFactory.Instance.HandyBuild(m_DKTitle, ConfigManager.inst.DB_DKArenaTitleReward.GetTitleImage(score), null, true, true, string.Empty);
        // dkData.Name is passed through localization before it is displayed.
        m_DKName.text = Utils.XLAT(dkData.Name);
        m_Level.text = string.Format(Utils.XLAT("dragon_knight_level_num"), dkData.Level.ToString());
        m_Damage.text = string.Format(Utils.XLAT("dragon_knight_pvp_damage_num"), damage);
        m_Heal.text = string.Format(Utils.XLAT("dragon_knight_pvp_health_num"), heal);
    }

    #endregion
}
