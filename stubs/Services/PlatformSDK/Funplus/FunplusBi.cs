// Stand-in for the platform SDK's analytics module (Funplus.FunplusBi): events are accepted and go
// nowhere.
namespace Funplus
{
    public class FunplusBi
    {
        private static readonly FunplusBi _instance = new FunplusBi();

        public static FunplusBi Instance
        {
            get { return _instance; }
        }

        public void TraceEvent(string eventName, string properties)
        {
        }
    }
}
