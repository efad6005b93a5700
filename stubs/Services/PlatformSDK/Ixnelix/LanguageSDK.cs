// Stand-in for the platform SDK's language module (Ixnelix.LanguageSDK): the request to report the
// game's language with the analytics is accepted and goes nowhere.
namespace Ixnelix
{
    public class LanguageSDK
    {
        private static readonly LanguageSDK _instance = new LanguageSDK();

        public static LanguageSDK Instance
        {
            get { return _instance; }
        }

        public void SetBiLanguage(bool enable)
        {
        }
    }
}
