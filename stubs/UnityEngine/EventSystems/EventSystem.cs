// Stand-in for the engine's UnityEngine.EventSystems namespace (imported by a file; the game's input goes through NGUI).
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}
