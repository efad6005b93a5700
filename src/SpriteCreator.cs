using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes sprites from texture paths for the map banners' SpriteRenderers and remembers them, so the
/// banner can release them all at once when it is hidden or refreshed.
/// </summary>
public class SpriteCreator
{
    readonly List<Sprite> m_Created = new List<Sprite>();

    public int Count
    {
        get { return m_Created.Count; }
    }

    /// <summary>
    /// A sprite of the whole texture at the path, pivot in the middle; null when there is no such
    /// texture.
    /// </summary>
    public Sprite CreateSprite(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        Texture2D texture = AssetManager.Instance.HandyLoad(path, typeof(Texture2D)) as Texture2D;
        if (texture == null)
        {
            return null;
        }
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        sprite.name = path;
        m_Created.Add(sprite);
        return sprite;
    }

    public void DestroyAllCreated()
    {
        for (int i = 0; i < m_Created.Count; i++)
        {
            if (m_Created[i] != null)
            {
                Object.Destroy(m_Created[i]);
            }
        }
        m_Created.Clear();
    }
}
