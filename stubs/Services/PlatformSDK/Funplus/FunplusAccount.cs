// Stand-in for the platform SDK's account module (Funplus.FunplusAccount). Sign-in answers with a local
// guest account (type Express): its id is made once and kept in PlayerPrefs until a sign-out, each
// sign-in gets a new session key. No social network is reachable here, so binding, unbinding and switching to one answer
// with an error through the delegate. The game's own account code (its IDelegate) stays in charge.
using System;
using UnityEngine;

namespace Funplus
{
    public class FunplusAccount
    {
        /// <summary>What the game registers to hear the account module's answers.</summary>
        public interface IDelegate
        {
            void OnOpenSession(bool isLoggedIn);

            void OnLoginSuccess(FunplusSession session);

            void OnLoginError(FunplusError error);

            void OnLogout();

            void OnBindAccountSuccess(FunplusSession session);

            void OnBindAccountError(FunplusError error);

            void OnCloseUserCenter();

            void OnResetPasswordSuccess(string fpid);

            void OnResetPasswordError(FunplusError error);

            void OnSwitchAccountError(FunplusError error);

            void OnUnbindAccountSuccess(FunplusSession session);

            void OnUnbindAccountError(FunplusError error);
        }

        private const string GuestIdKey = "FunplusAccount.GuestFpid";
        private const long ErrorNoNetwork = 2100;

        private static readonly FunplusAccount _instance = new FunplusAccount();
        private IDelegate _delegate;

        public static FunplusAccount Instance
        {
            get { return _instance; }
        }

        public void SetDelegate(IDelegate accountDelegate)
        {
            _delegate = accountDelegate;
        }

        /// <summary>Signs in the local guest account and reports the session.</summary>
        public void Login()
        {
            string fpid = PlayerPrefs.GetString(GuestIdKey, string.Empty);
            if (string.IsNullOrEmpty(fpid))
            {
                fpid = new System.Random().Next(100000000, int.MaxValue).ToString();
                PlayerPrefs.SetString(GuestIdKey, fpid);
                PlayerPrefs.Save();
            }
            if (_delegate != null)
            {
                _delegate.OnLoginSuccess(new FunplusSession(fpid, Guid.NewGuid().ToString("N"), FunplusAccountType.FPAccountTypeExpress, string.Empty, string.Empty, string.Empty));
            }
        }

        /// <summary>Ends the guest session: the guest is forgotten, so the next sign-in makes a new one.</summary>
        public void Logout()
        {
            PlayerPrefs.DeleteKey(GuestIdKey);
            PlayerPrefs.Save();
            if (_delegate != null)
            {
                _delegate.OnLogout();
            }
        }

        /// <summary>The SDK's own account screen; there is none here, so it closes at once.</summary>
        public void ShowUserCenter()
        {
            if (_delegate != null)
            {
                _delegate.OnCloseUserCenter();
            }
        }

        public void BindAccount(FunplusAccountType type)
        {
            if (_delegate != null)
            {
                _delegate.OnBindAccountError(NotReachable(type));
            }
        }

        public void UnbindAccount(FunplusAccountType type)
        {
            if (_delegate != null)
            {
                _delegate.OnUnbindAccountError(NotReachable(type));
            }
        }

        public void SwitchAccount(FunplusAccountType type)
        {
            if (_delegate != null)
            {
                _delegate.OnSwitchAccountError(NotReachable(type));
            }
        }

        private static FunplusError NotReachable(FunplusAccountType type)
        {
            return new FunplusError(ErrorNoNetwork, type + " is not reachable on this machine", "This account type is not available.");
        }
    }
}
