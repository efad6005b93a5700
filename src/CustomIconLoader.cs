using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows player portraits: the built-in portrait at once, then the player's uploaded picture when
/// the player has one (an http address in the icon field), downloaded once and kept when
/// needCache is set.
/// </summary>
public class CustomIconLoader : MonoBehaviour
{
    private static CustomIconLoader _instance;

    private readonly Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>();

    /// <summary>
    /// The picture each texture (or material) is waiting for; a later request for the same one
    /// replaces it.
    /// </summary>
    private readonly Dictionary<Object, string> _waiting = new Dictionary<Object, string>();

    public static CustomIconLoader Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("CustomIconLoader");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<CustomIconLoader>();
            }
            return _instance;
        }
    }

    public void requestCustomIcon(UITexture texture, string portraitPath, string customIcon, bool needCache = true)
    {
        if (texture == null)
        {
            return;
        }
        _waiting.Remove(texture);
        BuilderFactory.Instance.HandyBuild(texture, portraitPath, null, true, false, string.Empty);
        if (!IsCustomIcon(customIcon))
        {
            return;
        }
        Texture2D cached;
        if (_cache.TryGetValue(customIcon, out cached) && cached != null)
        {
            texture.mainTexture = cached;
            return;
        }
        _waiting[texture] = customIcon;
        StartCoroutine(Download(texture, customIcon, needCache));
    }

    /// <summary>
    /// The same for a portrait drawn by a mesh: the picture goes on the material's main texture.
    /// </summary>
    public void requestCustomIcon(Material material, string portraitPath, string customIcon, bool needCache = true)
    {
        if (material == null)
        {
            return;
        }
        _waiting.Remove(material);
        material.mainTexture = AssetManager.Instance.HandyLoad(portraitPath, typeof(Texture)) as Texture;
        if (!IsCustomIcon(customIcon))
        {
            return;
        }
        Texture2D cached;
        if (_cache.TryGetValue(customIcon, out cached) && cached != null)
        {
            material.mainTexture = cached;
            return;
        }
        _waiting[material] = customIcon;
        StartCoroutine(Download(material, customIcon, needCache));
    }

    private static bool IsCustomIcon(string customIcon)
    {
        return !string.IsNullOrEmpty(customIcon)
            && (customIcon.StartsWith("http://") || customIcon.StartsWith("https://"));
    }

    private IEnumerator Download(Object texture, string url, bool needCache)
    {
        WWW www = new WWW(url);
        yield return www;
        string wanted;
        if (texture == null || !_waiting.TryGetValue(texture, out wanted) || wanted != url)
        {
            yield break;
        }
        _waiting.Remove(texture);
        if (!string.IsNullOrEmpty(www.error))
        {
            D.warn("CustomIconLoader: {0} failed: {1}", url, www.error);
            yield break;
        }
        Texture2D picture = www.texture;
        if (picture == null)
        {
            yield break;
        }
        if (needCache)
        {
            _cache[url] = picture;
        }
        if (texture is UITexture)
        {
            ((UITexture)texture).mainTexture = picture;
        }
        else
        {
            ((Material)texture).mainTexture = picture;
        }
    }
}
