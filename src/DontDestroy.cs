using UnityEngine;

/// <summary>Keeps its object alive across scene loads.</summary>
public class DontDestroy : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
