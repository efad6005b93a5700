// Stand-in for the platform SDK's modules that the game imports without using anything from them:
// namespaces Ixnelix.Sdk (OperationTrace), IxnelixTranslater (Language) and IxnelixErrorLog
// (ServerRelocationManager). Each type here only keeps its namespace.
namespace Ixnelix.Sdk
{
    public static class SdkNamespace
    {
    }
}

namespace IxnelixTranslater
{
    public static class TranslaterNamespace
    {
    }
}

namespace IxnelixErrorLog
{
    public static class ErrorLogNamespace
    {
    }
}
