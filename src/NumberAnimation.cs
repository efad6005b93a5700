/*
 * Destroys its own GameObject whenever OnAnimationEnd is invoked.
 */
using UnityEngine;

public class NumberAnimation : MonoBehaviour 
{
    void OnAnimationEnd()
    {
        Destroy(gameObject);
    }
}
