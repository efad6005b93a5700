// Stand-in for the Adjust attribution SDK (com.adjust.sdk): the attribution data handed to the
// attribution callback.
namespace com.adjust.sdk
{
    public class AdjustAttribution
    {
        public string trackerName;
        public string clickLabel;
    }
}
