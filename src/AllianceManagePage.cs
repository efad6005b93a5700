/*
 * Shows the management panel that matches the local player's alliance title. UpdatePage hides
 * every title page first and then turns on the single page for the player's current title, so
 * calling it again after a title change swaps the view cleanly.
 */
using UnityEngine;
using DB;

public class AllianceManagePage : MonoBehaviour
{
    public GameObject m_BlockListDlg;
    public GameObject m_HighlordPage;
    public GameObject m_DukePage;
    public GameObject m_BaronPage;
    public GameObject m_KnightPage;
    public GameObject m_VassalPage;
    public GameObject m_HighlordLeave;
    public GameObject m_HighlordDisban;
    public UIGrid m_HighlordGrid;

    public void ShowPage()
    {
        gameObject.SetActive(true);
        UpdatePage();
    }

    public void HidePage()
    {
        gameObject.SetActive(false);
    }

    public void UpdatePage()
    {
        m_HighlordPage.SetActive(false);
        m_DukePage.SetActive(false);
        m_BaronPage.SetActive(false);
        m_KnightPage.SetActive(false);
        m_VassalPage.SetActive(false);

        // With no alliance data, or when the player is not in its member list, every page stays
        // hidden.
        AllianceData allianceData = PlayerData.inst.allianceData;
        if (allianceData == null)
            return;
        AllianceMemberData amd = allianceData.members.Get(PlayerData.inst.uid);
        if (amd == null)
            return;

        long title = amd.title;

        // Titles without a case here, such as Commoner, leave all five pages hidden.
        switch (title)
        {
            case AllianceTitle.Highlord:
                {
                    m_HighlordPage.SetActive(true);

                    // Leave and Disband are mutually exclusive. With memberCount 1 only Disband
                    // shows, and with 2 or more only Leave shows. The grid is repositioned
                    // afterwards so the one visible button is laid out.
                    m_HighlordLeave.SetActive(allianceData.memberCount > 1);
                    m_HighlordDisban.SetActive(allianceData.memberCount <= 1);
                    m_HighlordGrid.Reposition();
                }
                break;
            case AllianceTitle.Duke:
                m_DukePage.SetActive(true);
                break;
            case AllianceTitle.Baron:
                m_BaronPage.SetActive(true);
                break;
            case AllianceTitle.Knight:
                m_KnightPage.SetActive(true);
                break;
            case AllianceTitle.Vassal:
                m_VassalPage.SetActive(true);
                break;
        }
    }
}
