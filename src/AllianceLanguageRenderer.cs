/*
 * Shows a language name for the given locale and keeps that locale.
 */
using UnityEngine;

public class AllianceLanguageRenderer : MonoBehaviour
{
    public UILabel m_Text;

    public string m_Locale;

    public void Set(string locale)
    {
        m_Locale = locale;
        m_Text.text = Language.Instance.GetLanguageName(m_Locale);
    }
}
