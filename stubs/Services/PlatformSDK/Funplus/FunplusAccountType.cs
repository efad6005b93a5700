// Stand-in for the platform SDK's account types (Funplus.FunplusAccountType). Express is the local
// guest account the stand-in signs in with.
namespace Funplus
{
    public enum FunplusAccountType
    {
        FPAccountTypeUnknown,
        FPAccountTypeExpress,
        FPAccountTypeFacebook,
        FPAccountTypeGooglePlus,
        FPAccountTypeGameCenter,
        FPAccountTypeVK,
        FPAccountTypeWechat,
    }
}
