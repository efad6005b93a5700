using UnityEngine;

public class SceneAutoLoader : MonoBehaviour {

    public string sceneName = string.Empty;

	// Use this for initialization
	void Start ()
    {
        // Starts loading sceneName as soon as this object starts; set it in the Inspector.
        Application.LoadLevelAsync(sceneName);
    }
}
