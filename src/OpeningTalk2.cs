/*
 * On click, moves the opening cinematic past the second dialog. Basic resolution loads the rally
 * prefab and shows it under the UI 2D camera, NoRally makes the board play action 2, and any other
 * resolution does neither.
 */
using DG.Tweening;
using UnityEngine;
using UI;

public class OpeningTalk2 : MonoBehaviour {
	private const string rallypath = "Prefab/OpeningCinematic/OpeningRally";

	public void OnClickHandle() {
		if (OpeningCinematicManager.Instance.Resolution == OpeningCinematicManager.ResolutionType.Basic) {
			AssetManager.Instance.LoadAsync (rallypath, (obj, ret) => {
				Utils.DuplicateGOB(obj as GameObject, UIManager.inst.ui2DCamera.transform);
				AssetManager.Instance.UnLoadAsset(rallypath);
			} );
		} else if (OpeningCinematicManager.Instance.Resolution == OpeningCinematicManager.ResolutionType.NoRally) {
			OpeningCinematicManager.Instance.board.PlayAction (2);
		}
		// Runs at once in every branch, without waiting for the rally prefab to finish loading.
		Destroy (gameObject);
	}
}
