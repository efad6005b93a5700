/*
 * Detail popup for one talent skill: OnOpen takes a DragonKnightTalentInfo from its Parameter and
 * shows that talent's icon, localized name and description.
 */
using UI;

public class DragonKnightTalentSkillDetailPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public DragonKnightTalentInfo talentInfo;
    }
    public UITexture m_SkillIcon;
    public UILabel m_SkillName;
    public UILabel m_SkillDesc;

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Parameter param = orgParam as Parameter;
        // When there is no talent info, the icon and labels keep whatever they showed before.
        if (param.talentInfo != null)
        {
            BuilderFactory.Instance.HandyBuild(m_SkillIcon, param.talentInfo.imagePath, null, false, true, string.Empty);
            m_SkillName.text = param.talentInfo.LocName;
            m_SkillDesc.text = param.talentInfo.LocDescription;
        }
    }
}
