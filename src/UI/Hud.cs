using UnityEngine;

namespace UI
{
    /// <summary>
    /// Base of the heads-up displays that stay on screen under the dialogs (the timer list, the
    /// tower HUDs). They are shown and hidden with Show and Hide, which run OnShow and OnHide.
    /// </summary>
    public class Hud : UIControler
    {
    }
}
