// Stand-in for the platform SDK's device utilities (Funplus.FunplusSdkUtils): a native alert has no
// window here, so it is written to the log.
using UnityEngine;

namespace Funplus
{
    public class FunplusSdkUtils
    {
        private static readonly FunplusSdkUtils _instance = new FunplusSdkUtils();

        public static FunplusSdkUtils Instance
        {
            get { return _instance; }
        }

        public void ShowAlert(string title, string message, string buttonText)
        {
            Debug.Log(string.Format("[SDK alert] {0}: {1} [{2}]", title, message, buttonText));
        }
    }
}
