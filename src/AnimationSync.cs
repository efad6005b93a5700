/*
 * Sync logs the current sprite name, moves the parent to this object's world position, then sets
 * this object's local position to Vector3.one.
 */
using UnityEngine;

public class AnimationSync : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }

    public void Sync()
    {
        Debug.LogWarning("current name is " + GetComponent<SpriteRenderer>().sprite.name);
        transform.parent.position = transform.position;
        transform.localPosition = Vector3.one;
    }
}
