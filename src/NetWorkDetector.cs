using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

/// <summary>
/// Watches the health of the session: shows the retry, restart and restart-or-quit prompts of
/// network and server failures (one restart prompt at a time), and reports BI events, client
/// errors and RUM (network timing) records through the platform SDK's BI module. RUM records are
/// sent in groups of RUM_BATCH, and whatever is left when the app loses focus or the session ends.
/// </summary>
public class NetWorkDetector
{
    public enum RestartErrorType
    {
        Request,
        Maintenance,
        ServerError,
        Loading,
        Other,
    }

    public const int RUM_BATCH = 20;

    private static NetWorkDetector _instance;

    private readonly List<Hashtable> _rum = new List<Hashtable>();
    private bool _readyRestart;
    private bool _waittingRestart;
    private bool _retryShown;
    private bool _hasFocus = true;

    public static NetWorkDetector Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NetWorkDetector();
            }
            return _instance;
        }
    }

    /// <summary>
    /// True once a restart has been decided and not yet carried out.
    /// </summary>
    public bool WaittingRestart
    {
        get { return _waittingRestart; }
    }

    public void Init()
    {
        _readyRestart = false;
        _waittingRestart = false;
        _retryShown = false;
        _hasFocus = true;
    }

    public void Dispose()
    {
        FlushRUM();
        _readyRestart = false;
        _waittingRestart = false;
        _retryShown = false;
    }

    public void OnApplicationFocus(bool focus)
    {
        _hasFocus = focus;
        if (!_hasFocus)
        {
            FlushRUM();
        }
    }

    /// <summary>
    /// True while a restart prompt is up or a restart is pending, so a failure is reported once.
    /// </summary>
    public bool IsReadyRestart()
    {
        return _readyRestart || _waittingRestart;
    }

    public void PushBI(string eventName, string json)
    {
        Ixnelix.IxnelixBi.Instance.TraceEvent(eventName, json);
    }

    /// <summary>
    /// Records one network call: its action, address, status, latency (ms) and sizes (bytes).
    /// </summary>
    public void SaveRUMData(string action, string url, string status, int latency = 0, int requestSize = 0, int responseSize = 0)
    {
        Hashtable record = new Hashtable();
        record["action"] = action;
        record["url"] = url;
        record["status"] = status;
        record["latency"] = latency;
        record["request_size"] = requestSize;
        record["response_size"] = responseSize;
        record["time"] = NetServerTime.inst.ServerTimestamp;
        _rum.Add(record);
        if (_rum.Count >= RUM_BATCH)
        {
            FlushRUM();
        }
    }

    private void FlushRUM()
    {
        if (_rum.Count == 0)
        {
            return;
        }
        ArrayList records = new ArrayList(_rum);
        _rum.Clear();
        PushBI("rum", Utils.Object2Json(records));
    }

    public void SendRestartGameError2RUM(RestartErrorType type, string action, string errmsg)
    {
        Hashtable data = new Hashtable();
        data["type"] = type.ToString();
        data["action"] = action;
        data["error"] = errmsg;
        PushBI("restart_game", Utils.Object2Json(data));
    }

    public void Send37LoginError2RUM(string errmsg)
    {
        Hashtable data = new Hashtable();
        data["error"] = errmsg;
        PushBI("login_error_37", Utils.Object2Json(data));
    }

    public void PushClientError(string log, string stack)
    {
        Hashtable data = new Hashtable();
        data["log"] = log;
        data["stack"] = stack;
        PushBI("client_error", Utils.Object2Json(data));
    }

    /// <summary>
    /// Restarts the game, after a prompt with the default error text when showTip is set.
    /// </summary>
    public void RestartGame(bool showTip)
    {
        RestartGame(ScriptLocalization.Get("network_error_timeout_description", true), showTip);
    }

    /// <summary>
    /// Restarts the game, after a prompt showing tip when showTip is set. Only the first prompt of
    /// a session is shown.
    /// </summary>
    public void RestartGame(string tip, bool showTip)
    {
        if (_waittingRestart || (_readyRestart && showTip))
        {
            return;
        }
        if (!showTip)
        {
            DoRestart();
            return;
        }
        _readyRestart = true;
        string title = ScriptLocalization.Get("network_error_title", true);
        string ok = ScriptLocalization.Get("id_uppercase_confirm", true);
        ShowBox(title, tip, ok, string.Empty, ChooseConfirmationBox.ButtonState.OK_CENTER, DoRestart, null);
    }

    /// <summary>
    /// Offers to restart or to quit; restartText replaces the restart button's text when given.
    /// </summary>
    public void RestartOrQuitGame(string description, string title, string restartText = null)
    {
        if (_waittingRestart || _readyRestart)
        {
            return;
        }
        _readyRestart = true;
        string quit = ScriptLocalization.Get("exit_game_confirm_button", true);
        string restart = string.IsNullOrEmpty(restartText) ? ScriptLocalization.Get("id_uppercase_confirm", true) : restartText;
        ShowBox(title, description, quit, restart, ChooseConfirmationBox.ButtonState.CNACEL_AND_OK, QuitGame, DoRestart);
    }

    /// <summary>
    /// Offers to try again; retry runs when the player agrees. One retry prompt at a time.
    /// </summary>
    public void RetryTip(Action retry, string title, string description)
    {
        if (_retryShown || _waittingRestart)
        {
            return;
        }
        _retryShown = true;
        if (string.IsNullOrEmpty(title))
        {
            title = ScriptLocalization.Get("network_error_title", true);
        }
        if (string.IsNullOrEmpty(description))
        {
            description = ScriptLocalization.Get("network_error_timeout_description", true);
        }
        string ok = ScriptLocalization.Get("id_uppercase_retry", true);
        ShowBox(title, description, ok, string.Empty, ChooseConfirmationBox.ButtonState.OK_CENTER, () =>
        {
            _retryShown = false;
            if (retry != null)
            {
                retry();
            }
        }, null);
    }

    private void ShowBox(string title, string content, string left, string right, ChooseConfirmationBox.ButtonState state, Action leftAction, Action rightAction)
    {
        if (UI.UIManager.inst == null)
        {
            D.error("[NetWorkDetector] {0}: {1}", title, content);
            return;
        }
        UI.UIManager.inst.ShowConfirmationBox(title, content, left, right, state, leftAction, rightAction, null);
    }

    private void DoRestart()
    {
        _waittingRestart = true;
        FlushRUM();
        if (GameEngine.Instance != null)
        {
            GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Deep);
        }
        else
        {
            D.error("[NetWorkDetector] restart asked before the game engine exists");
        }
    }

    private void QuitGame()
    {
        FlushRUM();
        Application.Quit();
    }
}
