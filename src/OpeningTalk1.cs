/*
 * On click, loads the second opening dialog prefab and clones it under the UI 2D camera. Then,
 * still inside the load callback, it releases the asset and destroys this dialog.
 */
using DG.Tweening;
using UnityEngine;
using UI;

public class OpeningTalk1 : MonoBehaviour {
	private const string talk2path = "Prefab/OpeningCinematic/OpeningTalk2";

	public void OnClickHandle() {
		AssetManager.Instance.LoadAsync (talk2path, (obj, ret) => {
			Utils.DuplicateGOB(obj as GameObject, UIManager.inst.ui2DCamera.transform);
			AssetManager.Instance.UnLoadAsset(talk2path);
			Destroy(gameObject);
		});
	}
}
