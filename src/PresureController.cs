/*
 * Stress-test board for the opening march. GenerateOneTroop clones the template source1 and force1
 * children, puts the new source at a random point on a circle, and starts the cloned troop's march
 * from it.
 */
using UnityEngine;

public class PresureController : MonoBehaviour {
	public Camera cinematicCamera;

	private const float radius = 1000f;
	private const string sourcename = "source1";
	private const string troopname = "force1";

	/// <summary>
	/// Only turns the cinematic camera on if it is inactive.
	/// </summary>
	public void PlayAction(int action) {
		if (!cinematicCamera.gameObject.activeSelf) {
			cinematicCamera.gameObject.SetActive (true);
		}
	}

	void BeginAttack() {
		OpeningTroopController[] attacks = GetComponentsInChildren<OpeningTroopController> ();
		foreach (OpeningTroopController item in attacks) {
			item.StartCoroutine(item.BeginMove());
		}
	}


	public void GenerateOneTroop(bool needdragon = true, bool needtroop = true) {
		GameObject slider = Utils.FindChild (gameObject, sourcename);
		GameObject source = Utils.DuplicateGOB (slider, slider.transform.parent);
		// Converts a random angle to radians, then places the source 1000 units out in local x/y;
		// an angle of 90 gives (0, 1000, 0).
		float angle = Random.Range(0f, 360f);
		double rad = angle * System.Math.PI/ 180;
		float y = (float)System.Math.Sin(rad) * radius;
		float x = (float)System.Math.Cos(rad) * radius;
		source.transform.localPosition = new Vector3(x, y, 0);
		GameObject prefab = Utils.FindChild (gameObject, troopname);
		GameObject obj = Utils.DuplicateGOB (prefab, prefab.transform.parent);
		OpeningTroopController ota = obj.GetComponent<OpeningTroopController> ();
		ota.source = source.transform;
		ota.hasDragon = needdragon;
		// When needtroop is false, all four unit groups are off.
		ota.hasCavalry = needtroop;
		ota.hasInfantry = needtroop;
		ota.hasRanged = needtroop;
		ota.hasSiege = needtroop;
		ota.StartCoroutine (
			ota.BeginMove()
		);
	}
}
