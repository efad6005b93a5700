// Stand-in for the platform SDK's "FunplusSDK" namespace: RankData imports it and uses nothing from
// it, so this type only keeps the namespace.
namespace FunplusSDK
{
    public static class FunplusSdkNamespace
    {
    }
}
