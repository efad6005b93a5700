/*
 * Shows one research and all its levels in a popup. OnShow takes the TechLevel from UIParam and
 * fills the title, description and icon from its Tech. It then walks every level of that tech from
 * ResearchManager and builds three newline-separated columns: level, first bonus and power. The
 * rows line up because each level adds exactly one line to each column. OnClose hands the icon
 * texture back to BuilderFactory.
 */
using System.Collections.Generic;
using System.Text;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// Details of a research: its name, picture and description, and one row per level with the bonus
/// and power that level gives; the player's current level stands out.
/// </summary>
public class ResearchDetailInfoPopup : Popup
{
    public class UIParam : Popup.PopupParameter
    {
        public TechLevel techLevel;
    }

    public UILabel m_Title;
    public UILabel m_Description;
    public UITexture m_Icon;
    public UILabel m_Levels;
    public UILabel m_Bonuses;
    public UILabel m_Powers;
    public UIButton m_CloseButton;

    private TechLevel _techLevel;

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);
        if (m_CloseButton != null)
        {
            // The handler is hooked once at creation, so repeated shows do not add it again.
            EventDelegate.Add(m_CloseButton.onClick, OnCloseBtnClick);
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        UIParam param = orgParam as UIParam;
        _techLevel = param != null ? param.techLevel : null;
        // With no parameter or no tech, the labels keep whatever the last show wrote.
        if (_techLevel == null || _techLevel.Tech == null)
        {
            return;
        }
        Tech tech = _techLevel.Tech;
        if (m_Title != null)
        {
            m_Title.text = ScriptLocalization.Get(tech.Name, true);
        }
        if (m_Description != null)
        {
            m_Description.text = ScriptLocalization.Get(tech.Desc, true);
        }
        if (m_Icon != null)
        {
            BuilderFactory.Instance.HandyBuild(m_Icon, tech.IconPath, null, true, false, string.Empty);
        }

        StringBuilder levels = new StringBuilder();
        StringBuilder bonuses = new StringBuilder();
        StringBuilder powers = new StringBuilder();
        List<TechLevel> list = ResearchManager.inst.TechLevelList(tech.InternalID);
        for (int i = 0; i < list.Count; i++)
        {
            TechLevel level = list[i];
            bool current = level.InternalID == _techLevel.InternalID;
            // The current level is wrapped in an NGUI colour tag and its closing [-] in all three
            // columns. For example, with levels 1 to 3 and level 2 current, the level column reads
            // 1, [00ff00]2[-] and 3 on separate lines.
            string open = current ? "[00ff00]" : string.Empty;
            string close = current ? "[-]" : string.Empty;
            levels.Append(open).Append(level.Level).Append(close).Append('\n');
            // Only the first effect's modifier is shown. A level without effects gets an empty
            // line so the rows stay aligned.
            string bonus = level.Effects != null && level.Effects.Count > 0 ? level.Effects[0].FormattedModifier : string.Empty;
            bonuses.Append(open).Append(bonus).Append(close).Append('\n');
            powers.Append(open).Append(Utils.FormatThousands(level.Power.ToString())).Append(close).Append('\n');
        }
        // Trimming drops the final newline so that no blank row trails the columns.
        SetText(m_Levels, levels.ToString().TrimEnd('\n'));
        SetText(m_Bonuses, bonuses.ToString().TrimEnd('\n'));
        SetText(m_Powers, powers.ToString().TrimEnd('\n'));
    }

    private static void SetText(UILabel label, string text)
    {
        if (label != null)
        {
            label.text = text;
        }
    }

    public void OnCloseBtnClick()
    {
        Close();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        // The icon is released before the base close runs.
        if (m_Icon != null)
        {
            BuilderFactory.Instance.Release(m_Icon);
        }
        base.OnClose(orgParam);
    }
}
