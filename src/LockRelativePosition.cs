/*
 * Each LateUpdate moves this object so every locked world axis equals the target's plus its
 * offset, leaving unlocked axes as they are. It can also shrink the object by how far apart the
 * two are on the local z axis.
 */
using UnityEngine;

public class LockRelativePosition : MonoBehaviour {
	public Transform target;
	public bool lockX = false;
	public float offsetX = 0f;
	public bool lockY = false;
	public float offsetY = 0f;
	public bool lockZ = false;
	public float offsetZ = 0f;
	public bool scaleWithZOffset = false;
	Vector3 startScale;
	public float scaleMaxOffset = 5f;
	// Use this for initialization
	void Start()
	{
		if (target != null && scaleWithZOffset)
		{
			// startScale is taken only here, so Scale relies on target and scaleWithZOffset being
			// set before Start.
			startScale = transform.localScale;
			Scale();
		}
	}

	void Scale(){
		float dist = Mathf.Abs(transform.localPosition.z - target.localPosition.z);
		dist =  Mathf.Clamp(dist, 0f , scaleMaxOffset);
		transform.localScale = startScale * Mathfx.ScaleFloat(dist, 0f, scaleMaxOffset, 1f, 0f);
	}

	void LateUpdate () {
		if (target != null){
			Vector3 newPos = transform.position;
			if (lockX) newPos.x = target.position.x + offsetX;
			if (lockY) newPos.y = target.position.y + offsetY;
			if (lockZ) newPos.z = target.position.z + offsetZ;
			if (scaleWithZOffset) Scale();
			transform.position = newPos;
		}
	}
}
