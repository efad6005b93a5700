/*
 * Exposes the assistant's full-screen block and retry tip, plus restart and coroutine helpers on
 * this MonoBehaviour.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UI;
using UnityEngine;
using Logger = D;
using Debug = UnityEngine.Debug;

public partial class RequestManager
{
    public void ShowFullScreenBlock()
    {
        assistant.Block();
    }

    public void HideFullScreenBlock()
    {
        assistant.CancelBlock();
    }

    public void ShowRetryTip()
    {
        assistant.ShowRetry();
    }

    private void RestartGame()
    {
        NetServerTime.inst.StopSyncTime();

        UIManager.inst.CloseDlg(null);
        GameEngine.Instance.RestartGame();
    }

    /// <summary>
    /// Sets _isRestart, which silences ShowRetry and ShowError, then stops time sync and closes
    /// dialogs.
    /// </summary>
    private void RestartGame(string error)
    {
        _isRestart = true;

        NetServerTime.inst.StopSyncTime();
        UIManager.inst.CloseDlg(null);
    }

    public void BeginCoroutine(IEnumerator enu)
    {
        if (enu != null)
        {
            StartCoroutine(enu);
        }
    }
}
