/*
 * Test driver for the stress board. PlayOpeningCinematic loads the board, then the city under it,
 * hides the splash screen and starts the board. The AddTroops methods spawn one or ten troops,
 * with or without dragon or units. Instance looks up the component in the scene on first use and
 * throws if none exists.
 */
using UI;
using UnityEngine;

public class PresureTest : MonoBehaviour {
	private const string boardpath = "Prefab/OpeningCinematic/PresureBoard";
	private const string citypath = "Prefab/OpeningCinematic/PresureCity";

	private static PresureTest _instance;

	public static PresureTest Instance {
		get {
			if(_instance == null) {
				_instance = Object.FindObjectOfType<PresureTest>();
				if (null == _instance) {
					throw new System.ArgumentException("PresureTest hasn't been created yet.");
				}
			}
			return _instance;
		}
	}

	public PresureController board;

	public void Startup() {
		PlayOpeningCinematic ();
	}

	public void PlayOpeningCinematic() {
		// The city load is nested here because the city is parented under the loaded board. board
		// is assigned only in this callback.
		AssetManager.Instance.LoadAsync (boardpath, (obj, ret) => {
			GameObject go = Object.Instantiate(obj) as GameObject;
			AssetManager.Instance.UnLoadAsset(boardpath);
			board = go.GetComponent<PresureController>();
			AssetManager.Instance.LoadAsync(citypath, (objcity, retcity) => {
				GameObject city = Utils.DuplicateGOB(objcity as GameObject, go.transform);
				city.transform.localScale = Vector3.one;
				UIManager.inst.splashScreen.gameObject.SetActive(false);
				board.PlayAction(1);
				AssetManager.Instance.UnLoadAsset(citypath);
			});
		});
	}

	public void AddTroops1() {
		board.GenerateOneTroop ();
	}

	public void AddTroops2() {
		for (int i = 0; i < 10; i++) {
			board.GenerateOneTroop();
		}
	}

	public void AddTroops3() {
		board.GenerateOneTroop (false);
	}

	public void AddTroops4() {
		for (int i = 0; i < 10; i++) {
			board.GenerateOneTroop(false);
		}
	}

	public void AddTroops5() {
		// Dragon flag on, unit groups off.
		board.GenerateOneTroop (true, false);
	}

	public void AddTroops6() {
		for (int i = 0; i < 10; i++) {
			board.GenerateOneTroop(true, false);
		}
	}
}
