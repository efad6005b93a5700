/*
 * Multiplies the particle system's start speed by speedScale and the shared wind force's x
 * component, once at start.
 */
using UnityEngine;

public class CityCloudController : MonoBehaviour
{
    public float speedScale = 1f;

    // Use this for initialization
    void Start()
    {
        GetComponent<ParticleSystem>().startSpeed *= speedScale* CityEnvironment.WindForce.x;
    }
}
