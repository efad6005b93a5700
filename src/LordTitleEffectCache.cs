/*
 * Keeps a scene-persistent singleton that loads LordTitleEffect prefabs by name on demand and
 * caches their instances. GetSpritesByName loads, instantiates and caches an effect on its first
 * request. GetFramePerSecondByName only reads the cache, so it returns 10 until the sprites for
 * that name have been requested. Dispose destroys the cached instances and this object and clears
 * the static field, so the next Instance access finds or creates a new cache.
 */
using System.Collections.Generic;
using UnityEngine;

public class LordTitleEffectCache : MonoBehaviour {
	private static LordTitleEffectCache _instance = null;
	
    /// <summary>
    /// Returns the stored instance, else one found in the scene, else one on a new GameObject.
    /// </summary>
    public static LordTitleEffectCache Instance
	{
		get {
			if(_instance == null)
			{
				_instance = FindObjectOfType(typeof(LordTitleEffectCache)) as LordTitleEffectCache;
				if(_instance == null)
				{
					GameObject container = new GameObject("LordTitleEffectCache");
					_instance = container.AddComponent<LordTitleEffectCache>();
				}
			}
			return _instance;
		}
	}

	private const string EFFECT_PREFAB_PATH = "Prefab/LordTitleEffect/";
	
	private GameObject _effectObj = null;
	private Dictionary<string, LordTitleEffect> _effectCacheDict = new Dictionary<string, LordTitleEffect>();

	private void Start()
	{
		// Keeps the cache alive across scene loads.
		DontDestroyOnLoad(gameObject);
	}
	
	public void Dispose()
	{
		foreach(KeyValuePair<string, LordTitleEffect> effect in _effectCacheDict)
		{
			GameObject.Destroy(effect.Value.gameObject);
		}
		GameObject.Destroy(gameObject);
		
		_instance = null;
		_effectObj = null;
	}

	public int GetFramePerSecondByName(string effectName)
	{
		if(_effectCacheDict.ContainsKey(effectName) && _effectCacheDict[effectName] != null)
		{
			return _effectCacheDict[effectName].FramePerSecond;
		}
		return 10;// DEFAULT FRAMES
	}

	public Sprite[] GetSpritesByName(string effectName)
	{
		if(!_effectCacheDict.ContainsKey(effectName))
		{
			// If loading fails or the prefab lacks a LordTitleEffect, nothing is cached. The
			// method then returns null, and a later call tries the load again.
			_effectObj = AssetManager.Instance.HandyLoad(EFFECT_PREFAB_PATH + effectName, typeof(GameObject)) as GameObject;
			if(_effectObj != null)
			{
				_effectObj = GameObject.Instantiate(_effectObj);
				_effectObj.transform.parent = gameObject.transform;
				_effectObj.transform.localPosition = Vector3.zero;
				_effectObj.transform.localScale = Vector3.one;
				LordTitleEffect effect = _effectObj.GetComponent<LordTitleEffect>();
				if (effect)
				{
					_effectCacheDict.Add(effectName, effect);
				}
			}
		}
		
		if(_effectCacheDict.ContainsKey(effectName) && _effectCacheDict[effectName] != null)
		{
			return _effectCacheDict[effectName].SpriteCache;
		}
		return null;
	}
}
