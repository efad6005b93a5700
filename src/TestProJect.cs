using UnityEngine;

/// <summary>
/// Moves the object along world Z at the animator's Runspeed per second, instead of applying root
/// motion.
/// </summary>
public class TestProJect : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnAnimatorMove()
    {
        Animator animator = GetComponent<Animator>();
        if (animator)
        {
            Vector3 newposition = transform.position;
            newposition.z += animator.GetFloat("Runspeed") * Time.deltaTime;
            transform.position = newposition;
        }
    }
}
