/*
 * Two-tab dialog that shows either the experience page or the devour page for the one legend
 * passed in the parameter. Showing subscribes to tab changes and opens tab 0; hiding unsubscribes,
 * so handlers do not pile up across shows.
 */
using UnityEngine;
using SimpleJson;
using DB;
using UI;

/// <summary>
/// Parameter:
/// 			DB.LegendData legendData;
/// </summary>
public class LegendAddExpAndDevourDialog : Dialog
{
	public PageTabsMonitor m_Tabs;
	public LegendExpDialog m_ExpPage;
	public LegendDevourDialog m_DevourPage;

	private Parameter m_Parameter;

    public class Parameter : Dialog.DialogParameter
    {
		public LegendData legendData;

    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
		this.m_Parameter = orgParam as Parameter;
		m_Tabs.onTabSelected += OnTabSelected;
		m_Tabs.SetCurrentTab (0, true);

    }

	public override void OnHide (UIControler.UIParameter orgParam)
	{
		base.OnHide (orgParam);
		m_Tabs.onTabSelected -= OnTabSelected;
		m_ExpPage.Hide ();

	}

	/// <summary>
	/// Index 0 shows the experience page and 1 the devour page, each hiding the other; other
	/// indexes change nothing.
	/// </summary>
	private void OnTabSelected(int index)
	{
		if (index == 0) {
			m_ExpPage.Show (m_Parameter.legendData);
			m_DevourPage.Hide ();
		} else if (index == 1) {
			m_DevourPage.Show (m_Parameter.legendData);
			m_ExpPage.Hide ();
		}
	}

}
