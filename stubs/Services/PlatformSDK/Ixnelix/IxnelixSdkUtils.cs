// Stand-in for the platform SDK's device utilities (Ixnelix.IxnelixSdkUtils): answers from this
// machine (OS version, time zone, UI language); the phone identifiers (IMEI, Android id, IDFA, IDFV)
// do not exist here and are empty.
using System;
using System.Globalization;

namespace Ixnelix
{
    public class IxnelixSdkUtils
    {
        private static readonly IxnelixSdkUtils _instance = new IxnelixSdkUtils();

        public static IxnelixSdkUtils Instance
        {
            get { return _instance; }
        }

        public string GetOsVersion()
        {
            return Environment.OSVersion.VersionString;
        }

        /// <summary>The offset from UTC, e.g. "GMT+08:00".</summary>
        public string GetCurrentTimeZone()
        {
            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            return string.Format("GMT{0}{1:hh\\:mm}", offset < TimeSpan.Zero ? "-" : "+", offset);
        }

        /// <summary>The UI language as a culture name, e.g. "en-US" or "zh-CN"; empty when none is set.</summary>
        public string GetLanguage()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        public string GetAndroidIMEI()
        {
            return string.Empty;
        }

        public string GetAndroidID()
        {
            return string.Empty;
        }

        public string GetIDFA()
        {
            return string.Empty;
        }

        public string GetIDFV()
        {
            return string.Empty;
        }
    }
}
