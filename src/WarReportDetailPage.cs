/*
 * Controls a war report detail view with a victory or defeat header and two sub-pages, troops and
 * round summary, switched by SetView. SetData passes the same Hashtable to both sub-pages. Show
 * opens the current sub-page, defaulting to troops, and Hide lowers the panel alpha to 0.01
 * instead of deactivating it. Start caches the UIPanel that Show and Hide use, so those calls need
 * Start to have run.
 */
using UnityEngine;
using System.Collections;

public class WarReportDetailPage:MonoBehaviour
{
    public enum WarReportSubPage
    {
        None,
        Details,
        Troops,
        Bonus
    }
    
    public PageTabsMonitor tabMonitor;
    public WarReportTroopsPage troopsPage;
    public WarReportRoundSummaryPage roundSummaryPage;
    public GameObject defeatHeader;
    public GameObject victoryHeader;
    
    Hashtable _data;
    IReportSubPage _currentPage;
    UIPanel _panel;
    
    public void Start()
    {
        _panel = gameObject.GetComponent<UIPanel>();
        
    }

    public void SetData(Hashtable battleData, bool winner)
    {

        // Exactly one of the two headers is active.
        victoryHeader.SetActive(winner);
        defeatHeader.SetActive(!winner);
        
        _data = battleData;
        troopsPage.SetData(_data);
        roundSummaryPage.SetData(_data);
    }
    public void PreShow()
    {
        troopsPage.gameObject.SetActive(true);
        roundSummaryPage.gameObject.SetActive(true);
        troopsPage.Hide();
        roundSummaryPage.Hide();
    }

    public void Show()
    {
        _panel.alpha = 1f;
        // A first Show with no tab chosen opens the troops page.
        if (_currentPage == null)
        {
            _currentPage = troopsPage;
           
        }
        troopsPage.gameObject.SetActive(false);
        roundSummaryPage.gameObject.SetActive(false);
        _currentPage.Show();
    }

    public void Hide()
    {
        _panel.alpha = 0.01f;
        troopsPage.Show();
        roundSummaryPage.Hide();
    }

    /// <summary>
    /// Hides the outgoing page, switches which sub-page object is active, then shows the new
    /// current page.
    /// </summary>
    public void SetView(WarReportSubPage subPage)
    {
        if (_currentPage != null)
            _currentPage.Hide();
        switch (subPage)
        {
            case WarReportSubPage.Details:
                troopsPage.gameObject.SetActive(false);
                _currentPage = roundSummaryPage;
                roundSummaryPage.gameObject.SetActive(true);
                break;
            case WarReportSubPage.Troops:
                roundSummaryPage.gameObject.SetActive(false);
                _currentPage = troopsPage;
                troopsPage.gameObject.SetActive(true);
                break;
        }
        if (_currentPage != null)
            _currentPage.Show();
    }
    public void ShowDetails()
    {
        SetView(WarReportSubPage.Details);
    }
    public void ShowTroops()
    {
        SetView(WarReportSubPage.Troops);
    }
    public void ShowBonus()
    {
        SetView(WarReportSubPage.Bonus);
    }

    /// <summary>
    /// Both sub-pages implement this, since each one is assigned to _currentPage.
    /// </summary>
    public interface IReportSubPage
    {
        void SetData(Hashtable data);
        void Show();
        void Hide();
    }
}
