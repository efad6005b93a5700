/*
 * Popup that hosts the attack cutscene. On open it passes the win flag, show parameters and tower
 * data to the manager, starts the show, and reveals its texture once the show begins. On close it
 * cancels the pending end timer, terminates the show and opens the war report popup when report
 * data was supplied.
 */
using System.Collections;
using UnityEngine;
using UI;

/// <summary>
/// merlin tower attack show popup
/// </summary>
public class MerlinTowerAttackShowPopup : Popup
{
	public class Parameter : UI.Popup.PopupParameter
	{
		public MerlinTowerAttackShowPara para;
		public UserMerlinTowerData towerData;
        public bool isWin;
        public Hashtable warReportData;
	}
	
	public UITexture tex;

    bool _isWin = false;
    Hashtable _warReportData;
	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		base.OnOpen (orgParam);
        var param = orgParam as Parameter;
        _isWin = param.isWin;
        _warReportData = param.warReportData;

        // The texture stays hidden until onAttackShowBegin fires after the board has loaded.
        tex.gameObject.SetActive(false);
        // IsWin is written before Startup because the end timer reads it when battletime runs out.
        MerlinTowerAttachShowManager.Instance.IsWin = _isWin;
		MerlinTowerAttachShowManager.Instance.Startup(param.para, param.towerData);

        MerlinTowerAttachShowManager.Instance.onAttackShowBegin += ShowRenderTexture;
	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam);

        // The manager outlives this popup, so the handler is removed here; otherwise the next show
        // would call into this closed popup.
        MerlinTowerAttachShowManager.Instance.onAttackShowBegin -= ShowRenderTexture;
		MerlinTowerAttachShowManager.Instance.StopAttackShowCoroutine();
        MerlinTowerAttachShowManager.Instance.Terminate();
        ShowReport();
	}

	public void OnCloseButtonClicked()
	{
        UI.UIManager.inst.CloseTopPopup();
	}

    private void ShowRenderTexture()
    {
        tex.gameObject.SetActive(true);
    }

    private void ShowReport()
    {
        if(_warReportData != null)
        {
            UI.UIManager.inst.OpenPopup("MerlinTower/MerlinTowerWarReportPopup", new MerlinTowerWarReportPopup.Parameter()
            {
                winWar = _isWin,
                mailData = _warReportData,
                isFightMonster = true
            });
        }
    }
}
