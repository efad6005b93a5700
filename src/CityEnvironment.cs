using UnityEngine;

public class CityEnvironment : MonoBehaviour
{
    /// <summary>
    /// Shared wind vector read by cloud particle systems at their Start; only x is used for their
    /// speed.
    /// </summary>
    public static Vector3 WindForce = new Vector3(1f, 0f, 0f);

    // Use this for initialization
    void Start()
    {

    }
}
