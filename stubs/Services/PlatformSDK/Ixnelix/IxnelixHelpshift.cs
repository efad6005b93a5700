// Stand-in for the platform SDK's help-desk module (Ixnelix.IxnelixHelpshift): the requests to show
// the help desk or its FAQs are accepted and counted; there is no help desk to show here.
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

        /// <summary>How many times the FAQs were asked for.</summary>
        public int FAQsShown { get; private set; }

        public void ShowFAQs(bool isNew)
        {
            FAQsShown++;
        }
    }
}
