// Stand-in for the Adjust attribution SDK (com.adjust.sdk): the environment the SDK reports to.
namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox,
        Production,
    }
}
