// Replacement for the NGUI widget library: UIInputOnGUI, the helper that fed the platform's text
// events to the UIInput on its object. Typed text reaches inputs through UIInput.Insert here, so
// the component has nothing of its own to do.
using UnityEngine;

public class UIInputOnGUI : MonoBehaviour
{
}
