/*
 * Shows a localized yes/no question with an optional unit name and icon. OnCreate wires the two
 * buttons once. OnShow keeps the parameter that each press later reads its callback from. A press
 * closes the popup, then runs the chosen callback, and OnClose releases the icon texture.
 */
using System;
using I2.Loc;
using UI;

/// <summary>
/// Asks whether to dismiss troops (or destroy traps) of a unit; yes and no run the caller's
/// handlers.
/// </summary>
public class DismissTroopConfirmPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public string titleKey;
        public string contentKey;
        public string okKey;
        public string noKey;
        public Action okCallback;
        public Action noCallBack;
        /// <summary>
        /// When null, the unit name and icon are left as they were.
        /// </summary>
        public Unit_StatisticsInfo unit;
    }

    public UILabel m_Title;
    public UILabel m_Content;
    public UILabel m_UnitName;
    public UITexture m_UnitIcon;
    public UILabel m_OkLabel;
    public UILabel m_NoLabel;
    public UIButton m_OkButton;
    public UIButton m_NoButton;

    private Parameter _param;

    public override void OnCreate(UIControler.UIParameter orgParam)
    {
        base.OnCreate(orgParam);
        if (m_OkButton != null)
        {
            EventDelegate.Add(m_OkButton.onClick, OnOkPressed);
        }
        if (m_NoButton != null)
        {
            EventDelegate.Add(m_NoButton.onClick, OnNoPressed);
        }
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // A missing or wrong parameter becomes an empty one, so every label is blank and both
        // buttons just close.
        _param = orgParam as Parameter ?? new Parameter();
        SetText(m_Title, _param.titleKey);
        SetText(m_Content, _param.contentKey);
        SetText(m_OkLabel, _param.okKey);
        SetText(m_NoLabel, _param.noKey);
        if (_param.unit != null)
        {
            SetText(m_UnitName, _param.unit.Troop_Name_LOC_ID);
            if (m_UnitIcon != null)
            {
                BuilderFactory.Instance.HandyBuild(m_UnitIcon, _param.unit.Troop_ICON, null, true, false, string.Empty);
            }
        }
    }

    /// <summary>
    /// Skips missing labels; a null or empty key gives blank text instead of a localization lookup.
    /// </summary>
    private static void SetText(UILabel label, string key)
    {
        if (label != null)
        {
            label.text = string.IsNullOrEmpty(key) ? string.Empty : ScriptLocalization.Get(key, true);
        }
    }

    public void OnOkPressed()
    {
        // The callback is taken before Close and run after it, so it runs with the popup already
        // closed.
        Action ok = _param != null ? _param.okCallback : null;
        Close();
        if (ok != null)
        {
            ok();
        }
    }

    public void OnNoPressed()
    {
        // As with the yes button, a missing callback makes this button only close.
        Action no = _param != null ? _param.noCallBack : null;
        Close();
        if (no != null)
        {
            no();
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        // Frees the texture HandyBuild gave the icon before the base close runs.
        if (m_UnitIcon != null)
        {
            BuilderFactory.Instance.Release(m_UnitIcon);
        }
        base.OnClose(orgParam);
    }
}
