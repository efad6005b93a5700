using UnityEngine;

/// <summary>
/// Camera that clears the screen to black while the game restarts; the boot scene carries it.
/// </summary>
public class BlackCamera : MonoBehaviour
{
    public static BlackCamera Instance { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
