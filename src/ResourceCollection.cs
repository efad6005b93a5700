using UnityEngine;

/// <summary>
/// The floating "+amount" label over the HUD resource a collection went to.
/// </summary>
public class ResourceCollection : MonoBehaviour
{
    public UILabel content;
}
