/*
 * Drives the anniversary HUD entry. Its two highlight effects are shown while GetWorkshipCount(-1)
 * is positive, refreshed at Start and on each payload OnDataUpdate while enabled. A click during
 * the event requests fresh data and sets _isOpenDlg, so the next update opens the over dialog when
 * finished activities exist.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class Anniversary2YearHUD : MonoBehaviour
{
    public GameObject effectGo = null;

    public GameObject effectGo1 = null;

    private bool _isOpenDlg = false;

    private void Start()
    {
        OnDataFinish();
    }

    private void OnEnable()
    {
        // Removing first keeps a single subscription if OnEnable runs more than once.
        Anniversary2YearKingsPayload.Instance.OnDataUpdate -= OnDataFinish;
        Anniversary2YearKingsPayload.Instance.OnDataUpdate += OnDataFinish;
    }

    private void OnDisable()
    {
        Anniversary2YearKingsPayload.Instance.OnDataUpdate -= OnDataFinish;
    }

    public void OpenAnniversary2YearKings()
    {
        if (Anniversary2YearKingsPayload.Instance.IsRunning())
        {
            _isOpenDlg = true;

            Anniversary2YearKingsPayload.Instance.FetchDataFromRequest();
        }
    }

    private void OnDataFinish()
    {
        if (effectGo != null)
        {
			Utils.SetActive(effectGo, Anniversary2YearKingsPayload.Instance.GetWorkshipCount(-1) > 0);
        }

		if (effectGo1 != null) {
			Utils.SetActive(effectGo1,Anniversary2YearKingsPayload.Instance.GetWorkshipCount (-1) > 0);
		}

        if (_isOpenDlg)
        {
            // Cleared before anything else, so later data updates do not reopen the dialog.
            _isOpenDlg = false;

            List<Anniversary2YearKingsPayload.Anniversary2YearData> list = Anniversary2YearKingsPayload.Instance.GetOverActivity();

            if (list != null && list.Count > 0)
            {
                UIManager.inst.OpenDlg("Anniversary/2ndAnniversaryOverDlg", null, true, true, true);
            }
        }
    }
}
