/*
 * One selectable row of MailSelectionPopup: it shows a player's icon and name, and keeps that
 * player's name in a selection list shared by all rows, in step with its toggle.
 */
using System.Collections.Generic;
using UnityEngine;

public class MailSelectionRenderer : MonoBehaviour
{
    public UITexture m_PlayerIcon;
    public UILabel m_PlayerName;
    public UIToggle m_Toggle;

    private string m_Target;
    private List<string> m_Selection;

    public void SetData(string playerIcon, string customIcon, long lordTitleId,
        string playerName, string target, List<string> selection)
    {
        m_Target = target;
        m_Selection = selection;

        CustomIconLoader.Instance.requestCustomIcon(m_PlayerIcon, playerIcon, customIcon, false);
        LordTitlePayload.Instance.ApplyUserAvator(m_PlayerIcon, lordTitleId, 2);
        m_PlayerName.text = playerName;
        // Target and selection are assigned before this, so a change callback raised by Set finds
        // them.
        m_Toggle.Set(selection.Contains(target));
    }

    public void OnToggleChanged()
    {
        if(m_Toggle.value)
        {
            // Prevents adding the same name twice.
            if(!m_Selection.Contains(m_Target))
            {
                m_Selection.Add(m_Target);
            }
        }
        else
        {
            m_Selection.Remove(m_Target);
        }
    }
}
