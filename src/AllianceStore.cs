/*
 * Alliance store dialog with two tabs chosen by toggles: the first shows the honor panel and the
 * second the fund panel. Showing it starts ItemBag's time sync and selects the first tab; hiding
 * it hides both panels and stops the sync. Leaving the alliance while it is open hides the panels,
 * closes the dialog and shows a toast.
 */
using UI;
using UnityEngine;

public class AllianceStore : Dialog
{
    public UILabel m_Honor;
    public UIToggle[] m_Toggles;
    public AllianceStoreHonorPanel m_HonorPanel;
    public AllianceStoreFundPanel m_FundPanel;

    int m_SelectedIndex = -1;


    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        ItemBag.Instance.StartSyncTime();

        // Resetting to -1 makes the next toggle change count as a change, so tab 0's panel is
        // shown even if it was selected last time.
        m_SelectedIndex = -1;
        m_Toggles[0].Set(true);


        AllianceManager.Instance.onLeave += OnLeave;
    }

    void OnLeave()
    {
        m_HonorPanel.Hide();
        m_FundPanel.Hide();

        UIManager.inst.CloseDlg(null);
        UIManager.inst.toast.Show("You left the alliance.");
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearData();

        ItemBag.Instance.StopSyncTime();
        AllianceManager.Instance.onLeave -= this.OnLeave;
    }

    public void OnToggleValueChanged()
    {
        int selectedIndex = GetSelectedIndex();

        if (selectedIndex != m_SelectedIndex)
        {
            m_SelectedIndex = selectedIndex;

            if (m_SelectedIndex == 0)
            {
                m_FundPanel.Hide();
                m_HonorPanel.Show();
            }
            else if (m_SelectedIndex == 1)
            {
                m_HonorPanel.Hide();
                m_FundPanel.Show();
            }
        }
    }

    int GetSelectedIndex()
    {
        for (int i = 0; i < m_Toggles.Length; i++)
        {
            if (m_Toggles[i].value == true)
            {
                return i;
            }
        }

        // With no toggle on, -1 matches neither branch and the panels stay as they are.
        return -1;
    }


    void ClearData()
    {
        m_HonorPanel.Hide();
        m_FundPanel.Hide();
    }
}
