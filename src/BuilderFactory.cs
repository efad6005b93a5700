using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Binds textures to widgets by their Resources path: the texture is loaded through AssetManager
/// and set as the widget's texture, falling back to defaultPath when the path has none.
/// onBuildComplete reports the widget and whether a texture was found. Build counts a use of the
/// texture that Release gives back; HandyBuild loads without counting.
/// </summary>
public class BuilderFactory
{
    private static BuilderFactory _instance;

    /// <summary>
    /// Widgets bound by Build, with the path whose use they hold.
    /// </summary>
    private readonly Dictionary<UIWidget, string> _built = new Dictionary<UIWidget, string>();

    public static BuilderFactory Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BuilderFactory();
            }
            return _instance;
        }
    }

    public void HandyBuild(UIWidget widget, string path, Action<UIWidget, bool> onBuildComplete = null, bool isAutoDestroy = true, bool isAssetBundle = false, string defaultPath = "")
    {
        if (widget == null)
        {
            return;
        }
        ReleaseUse(widget);
        Texture texture = AssetManager.Instance.HandyLoad(path, typeof(Texture)) as Texture;
        if (texture == null && !string.IsNullOrEmpty(defaultPath))
        {
            texture = AssetManager.Instance.HandyLoad(defaultPath, typeof(Texture)) as Texture;
        }
        Bind(widget, texture, onBuildComplete);
    }

    public void Build(UIWidget widget, string path, Action<UIWidget, bool> onBuildComplete = null, bool isAutoDestroy = true, bool isTempAsset = false, bool isAssetBundle = true, string defaultPath = "")
    {
        if (widget == null)
        {
            return;
        }
        ReleaseUse(widget);
        string usedPath = path;
        Texture texture = AssetManager.Instance.Load(path, typeof(Texture)) as Texture;
        if (texture == null && !string.IsNullOrEmpty(defaultPath))
        {
            usedPath = defaultPath;
            texture = AssetManager.Instance.Load(defaultPath, typeof(Texture)) as Texture;
        }
        if (texture != null)
        {
            _built[widget] = usedPath;
        }
        Bind(widget, texture, onBuildComplete);
    }

    /// <summary>
    /// Takes the texture off the widget and gives back the use Build took.
    /// </summary>
    public void Release(UIWidget widget)
    {
        if (widget == null)
        {
            return;
        }
        ReleaseUse(widget);
        UITexture uiTexture = widget as UITexture;
        if (uiTexture != null)
        {
            uiTexture.mainTexture = null;
        }
    }

    private void ReleaseUse(UIWidget widget)
    {
        string path;
        if (_built.TryGetValue(widget, out path))
        {
            _built.Remove(widget);
            AssetManager.Instance.UnLoadAsset(path, null, null);
        }
    }

    private static void Bind(UIWidget widget, Texture texture, Action<UIWidget, bool> onBuildComplete)
    {
        UITexture uiTexture = widget as UITexture;
        if (uiTexture != null && texture != null)
        {
            uiTexture.mainTexture = texture;
        }
        if (onBuildComplete != null)
        {
            onBuildComplete(widget, texture != null);
        }
    }
}
