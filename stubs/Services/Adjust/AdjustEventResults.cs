// Stand-in for the Adjust attribution SDK (com.adjust.sdk): the data handed to the event success and
// failure callbacks (the game reads nothing from them).
namespace com.adjust.sdk
{
    public class AdjustEventSuccess
    {
    }

    public class AdjustEventFailure
    {
    }
}
