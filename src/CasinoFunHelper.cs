/*
 * Lazily created shared helper for the casino screens. It uses the casino_play stat to decide
 * whether the wheel spin is free, and after casino:getChest it opens either the wheel or a pending
 * card round. It also rate-limits sharing a card to chat and sends jackpot gambles, whose results
 * go to a callback and to JackpotPayload. isFreeOnceTime is public state that CasinoDlg sets when
 * a free spin is used.
 */
using System;
using System.Collections;

using System.Collections.Generic;
using UnityEngine;
using UI;

/// <summary>
/// Single instance help about casino the fun operations
/// </summary>
public class CasinoFunHelper {

    public struct BetType {
        public const string GOLD = "gold";
        public const string OTHER = "other";
    }

    /// <summary>
    /// Values compared with the type field of a jackpot:gamble reply.
    /// </summary>
    public struct WinType {
        public const int NO_WIN = 0;
        public const int X1_WIN = 1;
        public const int X5_WIN = 2;
        public const int JACKPOT_WIN = 3;
    }

    public bool isFreeOnceTime = false;
    private const string CASINO_SHARE_TIME = "casino_share_time";
    private static CasinoFunHelper _inst = null;
    public static CasinoFunHelper Instance{
        get {
            if (_inst == null) {
                _inst = new CasinoFunHelper();
            }
            return _inst;
        }
    }

    public string FreeSpinLeftTime {
        get {
            // Formats the time left until the end of the current UTC day.
            return Utils.FormatTime(NetServerTime.inst.TodayLeftTimeUTC(), false, false, true);
        }
    }

    public bool isFreeSpinRoulette() {
        DB.StatsData data = DB.DBManager.inst.DB_Stats.Get("casino_play");
        if (data != null) {
            bool ret = NetServerTime.inst.IsToday(data.mtime);
            // The spin is free when the stat's mtime is not today, unless isFreeOnceTime is
            // already set.
            if (!ret && isFreeOnceTime) {
                return false;
            }
            return !ret;
        } else {
            // A missing casino_play stat counts as a free spin.
            return true;
        }
    }

    public void ShowFirstCasinoScene() {
        MessageHub.inst.GetPortByAction("casino:getChest").SendRequest(null, (bool ret, object data) => {
            if (ret) {
                Hashtable hashtable = data as Hashtable;
                ArrayList openArray = new ArrayList();
                long chestId = -1;
                long shuffle = -1;
                // A failed reply or one without chest_id opens no dialog.
                if (hashtable != null && hashtable["chest_id"] != null) {
                    DB.DatabaseTools.UpdateData(hashtable, "chest_id", ref chestId);
                    DB.DatabaseTools.UpdateData(hashtable, "shuffle", ref shuffle);
                    DB.DatabaseTools.CheckAndParseOrgData(hashtable["opened"], out openArray);
                    if (chestId == -1) {
                        UIManager.inst.OpenDlg("Casino/CasinoDlg", null, true, true, true);
                    } else {
                        // chest_id -1 opens the wheel; any other id resumes the card round with
                        // its opened cells, and shuffling is allowed unless shuffle is 1.
                        UIManager.inst.OpenDlg("Casino/CasinoPickCardDlg", new CasinoPickCardDlg.Parameter { hitChestId = chestId, openedCells = openArray, canShuffle = shuffle == 1 ? false : true }, true, true, true);
                    }
                }
            }
        }, true);
    }    

    public void ShareCasinoCardDetails(bool isKingdomChannel = false) {
        int lastSendTime = PlayerPrefsEx.GetIntByUid(CASINO_SHARE_TIME);
        // A 300-second cooldown per user, measured from the last successful share.
        if (NetServerTime.inst.ServerTimestamp - lastSendTime < 300) {
            UIManager.inst.toast.Show(Utils.XLAT("toast_share_cooldown_notice"));
            return;
        }
        MessageHub.inst.GetPortByAction("casino:share").SendRequest(null, (bool ret, object data) => {
            if (ret) {
                Hashtable hashtable = data as Hashtable;
                long chestId = -1;
                if (hashtable != null && hashtable["ret"] != null) {
                    DB.DatabaseTools.UpdateData(hashtable, "ret", ref chestId);
                    if (chestId != -1 && ChatMessageManager.SendCasinoCardView(NetServerTime.inst.ServerTimestamp, PlayerData.inst.uid, chestId, isKingdomChannel)) {
                        // The timestamp is saved only when the reply has a chest id and the chat
                        // message is sent.
                        PlayerPrefsEx.SetIntByUid(CASINO_SHARE_TIME, NetServerTime.inst.ServerTimestamp);
                    }
                }
            }
        }, true);
    }

    #region JACKPOT FUNCTION

    public void PlayParticles(GameObject obj) {
        if (obj == null) { return; }
        // The object is activated first, then every child particle system is played.
        obj.SetActive(true);
        ParticleSystem[] particleyArray = obj.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < particleyArray.Length; i++) {
            particleyArray[i].Play();
        }
    }

    public void StopParticles(GameObject obj) {
        if (obj == null) {
            return;
        }

        ParticleSystem[] particleyArray = obj.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < particleyArray.Length; i++) {
            particleyArray[i].Stop();
        }
        // Deactivated only after every child system has been stopped.
        obj.SetActive(false);
    }

    #endregion

    #region JACKPOT
    /// <summary>
    /// Shows the jackpot scene.
    /// </summary>
    public void ShowJackpotScene() {
        JackpotPayload.Instance.RequestServerData((bool ret, object data) => {
            UIManager.inst.OpenDlg("Jackpot/JackpotDlg", null, true, true, true);
        });
    }
    
    public List<KeyValuePair<int, List<long>>> JackpotFakeSavedData {
        get {
            // Falls back to generated data until the real list has as many entries as there are
            // jackpot slots.
            if (ConfigManager.inst.DB_CasinoJackpot.JackpotData.Count < ConfigManager.inst.DB_CasinoJackpot.JackpotSlotCount) {
                return ConfigManager.inst.DB_CasinoJackpot.GetJackpotFakeData();
            }
            return ConfigManager.inst.DB_CasinoJackpot.JackpotData;
        }
    }
    /// <summary>
    /// Gambles the jackpot.
    /// </summary>
    /// <param name="betType">Bet type (gold or other).</param>
    /// <param name="callback">Receives the win type and the prize id (-1 for a jackpot win without one).</param>
    public void GambleJackpot(string betType, Action<long, long> callback) {
        Hashtable table = new Hashtable();
        table.Add("uid", PlayerData.inst.uid);
        table.Add("gamble_type", betType);
        MessageHub.inst.GetPortByAction("jackpot:gamble").SendRequest(table, (bool ret, object result) => {
            if (ret) {
                long type = 0;
                long prized = 0;
                Hashtable data = result as Hashtable;
                if (data != null) {
                    DB.DatabaseTools.UpdateData(data, "type", ref type);
                    DB.DatabaseTools.UpdateData(data, "id", ref prized);
                }
                // A jackpot win with id 0 is reported as -1; every other type passes its id
                // through unchanged.
                if (type == WinType.JACKPOT_WIN && prized == 0) {
                    prized = -1;
                }
                if (callback != null) {
                    callback(type, prized);
                }
                // Decoded after the callback runs, so the callback sees JackpotPayload's state
                // from before this reply.
                JackpotPayload.Instance.Decode(data);
            }
        }, true);
    }
    #endregion
}
