// Stand-in for the engine's device queries on a desktop: SystemInfo, Handheld, the touch keyboard, Gizmos.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
    public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }
    public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1, AspectFill = 2, Fill = 3 }
    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7 }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        // Stable for this machine and user, like the engine's identifier.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string seed = Environment.GetEnvironmentVariable("GAME_DEVICE_ID") ?? Environment.MachineName + "/" + Environment.UserName;
                using var sha = SHA1.Create();
                var sb = new StringBuilder();
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(seed))) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => "PC";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static string processorType => Environment.Is64BitProcess ? "x64" : "x86";
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// Fixed at 8192 and 1024 here, whereas Unity reports the machine's actual system and
        /// graphics memory in megabytes.
        /// </summary>
        public static int systemMemorySize => 8192;
        public static int graphicsMemorySize => 1024;
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        public static string graphicsDeviceVersion => "NULL 1.0";
        public static int graphicsShaderLevel => 30;
        public static int maxTextureSize => 8192;
        public static bool supportsGyroscope => false;
        public static bool supportsAccelerometer => false;
        public static bool supportsVibration => false;
        public static bool supportsLocationService => false;
        /// <summary>
        /// Returns true for every format here; Unity answers for the formats the current graphics
        /// device supports.
        /// </summary>
        public static bool SupportsTextureFormat(TextureFormat format) => true;
    }

    public static class Handheld
    {
        // Not a handheld: no movie is shown.
        public static bool PlayFullScreenMovie(string path) => false;
        public static bool PlayFullScreenMovie(string path, Color bgColor) => false;
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) => false;
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) => false;
        public static void Vibrate() { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
        public static bool use32BitDisplayBuffer { get; set; } = true;
    }

    public class TouchScreenKeyboard
    {
        public static bool isSupported => false;
        public static bool visible => false;
        public static Rect area => new Rect(0f, 0f, 0f, 0f);
        public static bool hideInput { get; set; }

        public string text { get; set; } = "";
        public bool active { get; set; }
        public bool done => true;
        public bool wasCanceled => false;

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
            => new TouchScreenKeyboard { text = text ?? "" };
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>
        /// Every draw call in this class is empty, while Unity draws gizmos in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }
}
