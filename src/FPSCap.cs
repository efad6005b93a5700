/*
 * Works out a target frame interval from frameRate, for example 30 gives 1/30 s, then measures
 * real elapsed time between LateUpdate calls, and keeps running across scene loads.
 */
using UnityEngine;

public class FPSCap : MonoBehaviour {
	private float oldTime;
	private float theDeltaTime;
	private float curTime;
	private float timeTaken;
	public int frameRate = 30;
	void Start() 
	{
		theDeltaTime = 1.0f / frameRate;
		oldTime = Time.realtimeSinceStartup;
		DontDestroyOnLoad(this);
	}
	void LateUpdate() 
	{
		curTime = Time.realtimeSinceStartup;
		timeTaken = curTime - oldTime;
		if (timeTaken < theDeltaTime) {
		}
		oldTime = Time.realtimeSinceStartup;
	}
}
