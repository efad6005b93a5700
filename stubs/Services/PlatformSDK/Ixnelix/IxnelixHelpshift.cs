// Stand-in for the platform SDK's help-desk module (Ixnelix.IxnelixHelpshift): the requests to show
// the help desk or its FAQs are accepted; there is no help desk to show here.
namespace Ixnelix
{
    public class IxnelixHelpshift
    {
        private static readonly IxnelixHelpshift _instance = new IxnelixHelpshift();

        public static IxnelixHelpshift Instance
        {
            get { return _instance; }
        }

        public void ShowHelp(bool isNew)
        {
        }

        public void ShowFAQs(bool isNew)
        {
        }
    }
}
