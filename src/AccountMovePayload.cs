/*
 * Handles the client side of moving an account. It fetches a migration code from the server and
 * puts it on the clipboard with a prefix. It later reads a code back to fetch the linked account
 * info and to perform the migration. GetAccountMigrateInfo and StartAccountMigrate both send the
 * code read through AccountMigrateCode. A successful migration closes the UI and marks a game
 * restart, while CancelAccountMove clears the clipboard and returns to sign-in.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UI;
using DB;

public class AccountMovePayload
{
    /// <summary>
    /// Prepended to the server code when it is written to the clipboard, and cut off again by
    /// AccountMigrateCode.
    /// </summary>
    const string MIGRATE_CODE_PREFIX = "CODE_";

    #region Singleton

    private static AccountMovePayload _instance;

    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public static AccountMovePayload Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AccountMovePayload();
            }
            return _instance;
        }
    }
    #endregion

    public PackageMigrateRewardsInfo GetAccountMigrateRewardInfo()
    {
        return ConfigManager.inst.DB_PackageMigrateRewards.Get("package_migrate_reward");
    }

    public bool IsMovingAccount
    {
        get
        {
            return false;
        }
    }

    public string DeviceId
    {
        get
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Any value longer than the five-character prefix loses its first five characters, whatever
    /// they are. CODE_AB12 gives AB12, while a value that is exactly CODE_ or shorter is returned
    /// unchanged.
    /// </summary>
    public string AccountMigrateCode
    {
        get
        {
            string code = UniCopipe.Value;
            if (!string.IsNullOrEmpty(code) && code.Length > MIGRATE_CODE_PREFIX.Length)
            {
                code = code.Remove(0, MIGRATE_CODE_PREFIX.Length);
            }
            return code;
        }
    }

    public void CancelAccountMove()
    {
        // The clipboard is emptied first so that a leftover code is not read again through
        // AccountMigrateCode.
        Utils.SetClipboardText(string.Empty);

        CitadelSystem.inst.CheckTutorial();
        CitadelSystem.inst.OpenSignInPopUp();
    }

    public void ShowAccountMove()
    {
        UIManager.inst.OpenPopup("Account/AccountMovePopup", null);
    }

    public void SyncAccountMigrateCode(System.Action<bool, object> callback)
    {
        Hashtable args = new Hashtable();
        args.Add("device_id", DeviceId);

        string channel = CustomDefine.GetSeverChannel();
        // The channel is sent only when one is defined.
        if (!string.IsNullOrEmpty(channel))
        {
            args.Add("channel", channel);
        }

        MessageHub.inst.GetPortByAction("Player:generateMigrateCode").SendRequest(args, delegate(bool ret, object data)
        {
            // Only a successful reply that has a code key touches the clipboard; the callback runs
            // in every case with the raw reply.
            if (ret && data != null)
            {
                Hashtable ht = data as Hashtable;
                if (ht != null && ht.ContainsKey("code"))
                {
                    string code = ht["code"].ToString();
                    Utils.SetClipboardText(MIGRATE_CODE_PREFIX + code);
                }
            }
            callback(ret, data);
        }, true);
    }

    public void GetAccountMigrateInfo(System.Action<bool, object> callback = null)
    {
        Hashtable args = new Hashtable();
        args.Add("device_id", DeviceId);
        args.Add("code", AccountMigrateCode);

        MessageHub.inst.GetPortByAction("Player:getMigrateAccountInfo").SendRequest(args, callback, true);
    }

    public void StartAccountMigrate()
    {
        Hashtable args = new Hashtable();
        args.Add("device_id", DeviceId);
        args.Add("code", AccountMigrateCode);

        MessageHub.inst.GetPortByAction("Player:migrate").SendRequest(args, delegate(bool ret, object data)
        {
            // On success the used code is cleared, all popups and the dialog are closed, and a
            // restart in Lite mode is marked. A failed reply changes nothing here.
            if (ret)
            {
                Utils.SetClipboardText(string.Empty);
                UIManager.inst.CloseAllPopup(null);
                UIManager.inst.CloseDlg(null);
                GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Lite);
            }
        }, true);
    }
}
