using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Busy spinner: plays the sprites of its UISprite's atlas whose names start with namePrefix, in
/// name order, framesPerSecond frames a second. RebuildSpriteList reads the frames again (after the
/// atlas or prefix changed) and starts from the first.
/// </summary>
public class SpriteAnimation : MonoBehaviour
{
    public UISprite sprite;

    public string namePrefix = string.Empty;

    public int framesPerSecond = 10;

    private readonly List<string> _frames = new List<string>();

    private float _delta;

    private int _index;

    public void RebuildSpriteList()
    {
        _frames.Clear();
        _index = 0;
        _delta = 0f;
        if (sprite == null || sprite.atlas == null)
        {
            return;
        }
        List<UISpriteData> sprites = sprite.atlas.spriteList;
        for (int i = 0; i < sprites.Count; i++)
        {
            if (string.IsNullOrEmpty(namePrefix) || sprites[i].name.StartsWith(namePrefix))
            {
                _frames.Add(sprites[i].name);
            }
        }
        _frames.Sort(System.StringComparer.Ordinal);
        if (_frames.Count > 0)
        {
            sprite.spriteName = _frames[0];
        }
    }

    void Update()
    {
        if (_frames.Count < 2 || framesPerSecond <= 0)
        {
            return;
        }
        _delta += Time.deltaTime;
        float rate = 1f / framesPerSecond;
        while (_delta >= rate)
        {
            _delta -= rate;
            _index = (_index + 1) % _frames.Count;
            sprite.spriteName = _frames[_index];
        }
    }
}
