/*
 * Symbol picker popup in which three panels select the flag, shield and pattern indices, and every
 * selection redraws the preview AllianceSymbol. OnOkay refuses any locked part with a toast.
 * Otherwise it closes the popup and hands the packed code to the callback.
 */
using UnityEngine;
using System;


public class AllianceSymbolPopup : PopupBase
{
    [SerializeField]
    private AllianceSymbolPiecePanel m_FlagSymbolPanel;

    [SerializeField]
    private AllianceSymbolPiecePanel m_ShieldSymbolPanel;

    [SerializeField]
    private AllianceSymbolPiecePanel m_PatternSymbolPanel;

    [SerializeField]
    private AllianceSymbol m_AllianceSymbol;

    private Action<long> m_Callback;
    private long m_Flag;
    private long m_Shield;
    private long m_Pattern;

    public void Initialize(long symbol, Action<long> callback)
    {
        m_Callback = callback;
        // Appended first so the arrays handed to the panels below already include the config
        // icons.
        if (!AllianceSymbol.isSymbolAppended)
        {
            AllianceSymbol.AppendSymbolSprites();
        }

        m_Flag = AllianceSymbol.GetFlag(symbol);
        m_Shield = AllianceSymbol.GetShield(symbol);
        m_Pattern = AllianceSymbol.GetPattern(symbol);
        m_AllianceSymbol.SetSymbols(m_Flag, m_Shield, m_Pattern);

        // Type ids 1, 2 and 3 must match those OnOkay passes to IsBannerLocked. Each stored index
        // must fall within its array.
        m_FlagSymbolPanel.Initialize(AllianceSymbol.FLAG_SPRITES, 1, (int)m_Flag, OnFlagSelected);
        m_ShieldSymbolPanel.Initialize(AllianceSymbol.SHIELD_SPRITES, 2, (int)m_Shield, OnShieldSelected);
        m_PatternSymbolPanel.Initialize(AllianceSymbol.PATTERN_SPRITES, 3, (int)m_Pattern, OnPatternSelected);
    }

    void OnFlagSelected(GameObject go)
    {
        // The piece index is the entry's position in the sprite array, so it is a valid sprite
        // index.
        m_Flag = go.GetComponent<AllianceSymbolPiece>().Index;
        m_AllianceSymbol.SetSymbols(m_Flag, m_Shield, m_Pattern);
    }

    void OnShieldSelected(GameObject go)
    {
        m_Shield = go.GetComponent<AllianceSymbolPiece>().Index;
        m_AllianceSymbol.SetSymbols(m_Flag, m_Shield, m_Pattern);
    }

    void OnPatternSelected(GameObject go)
    {
        m_Pattern = go.GetComponent<AllianceSymbolPiece>().Index;
        m_AllianceSymbol.SetSymbols(m_Flag, m_Shield, m_Pattern);
    }

    public void OnClose()
    {
        Close();
    }

    public void OnOkay()
    {
        if (AllianceSymbol.IsBannerLocked(1, (int)m_Flag) || AllianceSymbol.IsBannerLocked(2, (int)m_Shield) || AllianceSymbol.IsBannerLocked(3, (int)m_Pattern))
        {
            UI.UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_hall_locked_materials"));
            return;
        }

        // The popup closes before the callback runs.
        Close();
        if (m_Callback != null)
        {
            m_Callback(AllianceSymbol.GetSymbol(m_Flag, m_Shield, m_Pattern));
        }
    }
}
