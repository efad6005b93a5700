// Stand-in for the platform SDK's error object (Funplus.FunplusError), handed to the delegates of the
// account and payment modules when a request fails.
namespace Funplus
{
    public class FunplusError
    {
        private readonly long _errorCode;
        private readonly string _errorMsg;

        public FunplusError(long errorCode, string errorMsg, string errorLocalizedMsg)
        {
            _errorCode = errorCode;
            _errorMsg = errorMsg;
            ErrorLocalizedMsg = errorLocalizedMsg;
        }

        public string ErrorLocalizedMsg { get; private set; }

        public string GetErrorMsg()
        {
            return _errorMsg;
        }

        public string GetErrorLocalizedMsg()
        {
            return ErrorLocalizedMsg;
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", _errorCode, _errorMsg);
        }
    }
}
