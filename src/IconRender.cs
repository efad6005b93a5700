using UnityEngine;

/// <summary>
/// Show loads a texture from a path into iconTexture through BuilderFactory, and Hide releases it.
/// </summary>
public class IconRender : MonoBehaviour {
	public UITexture iconTexture;

	public void Show(string path)
    {
		BuilderFactory.Instance.HandyBuild(iconTexture, path, null);
	}

	public void Hide()
    {
		BuilderFactory.Instance.Release(iconTexture);
	}
	
}
