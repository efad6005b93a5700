// Stand-in for the engine's UnityEngine.UI namespace (imported by a few files; the game draws its UI with NGUI).
namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }
}
