/*
 * Popup shown when the dragon knight levels up: it labels the new level, builds the banner and
 * skill/talent textures, shows a character preview and plays the level-up sound.
 */
using UnityEngine;
using DB;
using UI;

public class DragonKnightLevelUpPopup : Popup
{
    public new class Parameter : PopupParameter
    {
        public DragonKnightData dragonKnightData;
    }

    public UILabel m_Level;
    public UITexture m_Banner;
    public DragonKnightPreview m_Preview;

    public UITexture m_Skill;
    public UITexture m_Talent;

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // orgParam must be a Parameter carrying the knight data. The label is the localized level
        // word, a space, then the level, as in "<word> 5".
        Parameter param = orgParam as Parameter;
        m_Level.text = Utils.XLAT("barracks_02_uppercase_level") + " " + param.dragonKnightData.Level.ToString();

        // The preview is detached to the scene root, so its local position and scale become world
        // values. This is why OnClose destroys it explicitly.
        m_Preview.transform.parent = null;
        m_Preview.transform.localPosition = Vector3.zero;
        m_Preview.transform.localScale = Vector3.one;

        BuilderFactory.Instance.HandyBuild(m_Banner, "Texture/lord_level_up_banner", null);
        BuilderFactory.Instance.HandyBuild(m_Skill, "Texture/DragonKnight/DungeonTexture/dragon_knight_level_up_skills", null, true);
        BuilderFactory.Instance.HandyBuild(m_Talent, "Texture/DragonKnight/DungeonTexture/dragon_knight_level_up_talents", null, true);

        // Gender comes from the player's current knight data, not from the parameter.
        m_Preview.InitializeCharacter(PlayerData.inst.dragonKnightData.Gender);

        AudioManager.Instance.StopAndPlaySound("sfx_ui_dragon_levelup");
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);

        GameObject.Destroy(m_Preview.gameObject);
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
