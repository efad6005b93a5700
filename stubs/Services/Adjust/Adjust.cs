// Stand-in for the Adjust attribution SDK (namespace com.adjust.sdk): no attribution service is
// reached, so there is no Adjust device id (getAdid answers null).
namespace com.adjust.sdk
{
    public class Adjust
    {
        public static string getAdid()
        {
            return null;
        }
    }
}
