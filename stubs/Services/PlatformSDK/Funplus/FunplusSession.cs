// Stand-in for the platform SDK's login session (Funplus.FunplusSession), handed to the account
// delegate on sign-in, bind and unbind.
namespace Funplus
{
    /// <summary>
    /// Keeps the six values given to its constructor unchanged and hands each back through a
    /// getter; GetAccountType returns the same value as AccountType.
    /// </summary>
    public class FunplusSession
    {
        private readonly string _fpid;
        private readonly string _sessionKey;
        private readonly string _email;
        private readonly string _snsId;
        private readonly string _snsName;

        public FunplusSession(string fpid, string sessionKey, FunplusAccountType accountType, string email, string snsId, string snsName)
        {
            _fpid = fpid;
            _sessionKey = sessionKey;
            AccountType = accountType;
            _email = email;
            _snsId = snsId;
            _snsName = snsName;
        }

        public FunplusAccountType AccountType { get; private set; }

        public string GetFpid()
        {
            return _fpid;
        }

        public string GetSessionKey()
        {
            return _sessionKey;
        }

        public FunplusAccountType GetAccountType()
        {
            return AccountType;
        }

        public string GetEmail()
        {
            return _email;
        }

        public string GetSnsId()
        {
            return _snsId;
        }

        public string GetSnsName()
        {
            return _snsName;
        }
    }
}
