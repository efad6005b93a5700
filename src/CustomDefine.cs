using UnityEngine;

/// <summary>
/// The package's build flags: which store channel it was made for and which SDK environment it
/// talks to. They are fixed per build; this build is the official package on the sandbox SDK.
/// </summary>
public static class CustomDefine
{
    public enum ChannelEnum
    {
        GooglePlay,
        Amazon,
        Onestore,
        Samsung,
        TORLAZO,
        Mycard,
        ALIPAY,
        WECHAT,
        OFFICIAL,
    }

    public static ChannelEnum Channel = ChannelEnum.OFFICIAL;

    /// <summary>Whether the SDKs run against their production servers (else their sandboxes).</summary>
    public static bool ProductionSDK = false;

    /// <summary>The channel's name as payment and trace code compare it ("google", "official", ...).</summary>
    public static string GetChannel()
    {
        switch (Channel)
        {
            case ChannelEnum.GooglePlay: return "google";
            case ChannelEnum.TORLAZO: return "cn37";
            default: return Channel.ToString().ToLowerInvariant();
        }
    }

    /// <summary>The channel payments go through.</summary>
    public static string GetIAPChannel()
    {
        return GetChannel();
    }

    /// <summary>The channel the login tells the server.</summary>
    public static string GetSeverChannel()
    {
        return GetChannel();
    }

    public static bool IsTorlaZoPackage() { return Channel == ChannelEnum.TORLAZO; }
    public static bool IsMyCardDefine() { return Channel == ChannelEnum.Mycard; }
    public static bool IsOfficialDefine() { return Channel == ChannelEnum.OFFICIAL; }

    /// <summary>A channel outside the big app stores (no store rating, no store subscriptions).</summary>
    public static bool IsSpecialChannel()
    {
        return Channel != ChannelEnum.GooglePlay && Channel != ChannelEnum.Amazon;
    }

    /// <summary>The iOS package for mainland China: the China channel on an iPhone.</summary>
    public static bool IsiOSCNDefine()
    {
        return Channel == ChannelEnum.TORLAZO && Application.platform == RuntimePlatform.IPhonePlayer;
    }

    public static bool IsProductionSDK() { return ProductionSDK; }
    public static bool IsSandboxSDK() { return !ProductionSDK; }

    /// <summary>Version suffix naming the channel, empty for the store packages: "V 1.2.3-official".</summary>
    public static string GetVersionFlag()
    {
        return IsSpecialChannel() ? "-" + GetChannel() : string.Empty;
    }

    /// <summary>Version suffix marking a sandbox SDK build: "s".</summary>
    public static string GetSDKFlag()
    {
        return ProductionSDK ? string.Empty : "s";
    }
}
