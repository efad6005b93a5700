using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Class <c>AudioManger</c> is a singleton audio manager.it is  used with FrameWork asset manager together.
/// </summary>
public class AudioManager : MonoBehaviour
{
    // Prefix for audio resources.
    private const string sfxPath = "Audio/SFX/";
    /// <summary>
    /// BGM names are looked up in the audio table like SFX, so this prefix is not applied here.
    /// </summary>
    private const string bgmPath = "Audio/BGM/";
    // BGM's audio source in scene.
    private AudioSource BGMAudioSource;
    // A Dictionary stroe audioname as key and audiosource as value. 
    private Dictionary<string, AudioSource> saPair;
    // To cache recently created 5 audioclip. 
    private FrequencyCache<AudioClip> audioCache;
    // Audio name ad backup.
    private string musicName;

    /// <summary>
    /// Reused every frame to collect finished sources, because a dictionary cannot be changed while
    /// being enumerated.
    /// </summary>
    private List<string> deleteSA = new List<string>();

    private static AudioManager _instance = null;
    public static AudioManager Instance
    {
        get
        {
            // Falls back to a scene search before Awake runs; throws if there is no manager at
            // all.
            if (_instance == null)
            {
                _instance = FindObjectOfType<AudioManager>();
                if (null == _instance)
                {
                    throw new ArgumentException("lost of audio manager");
                }
            }
            return _instance;
        }
    }

    [DevSetting("Mute Sound")]
    private static bool devMuteSound = false;

    public bool IsEnabled
    {
        get { return true; }
    }
    /// <summary>
    /// Assumes an AudioSource on the same object for BGM; SFX sources are added on demand.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        // Initialize BGM audio source component.
        BGMAudioSource = gameObject.GetComponent<AudioSource>();
        // Make it capacity 2 because sometimes cross city is often.
        saPair = new Dictionary<string, AudioSource>(2); 
        // cache size 5
        audioCache = new FrequencyCache<AudioClip>(5);
        // Subscribed here and only removed by Dispose, which must be called to drop the handler.
        SettingManager.Instance.OnSettingChanged += OnSettingChangeHandler;
    }

    public void Dispose()
    {
        SettingManager.Instance.OnSettingChanged -= OnSettingChangeHandler;
    }

    // Call back when setting chaged. Control play state.
    private void OnSettingChangeHandler()
    {
        if (!SettingManager.Instance.IsMusicOff)
        {
            if (!BGMAudioSource.isPlaying)
            {
                // if this is first play.
                if(BGMAudioSource.clip == null)
                {
                    // Music turned back on with no clip yet: starts the last requested track,
                    // stored even while music was off.
                    if (!string.IsNullOrEmpty(musicName))
                    {
                        PlayBGM(musicName);
                    }
                      
                }
                else
                {
                   BGMAudioSource.Play();
                }
            }
        }
        else
        {
            BGMAudioSource.Stop();
        }
    }
    private void Update()
    {
        UpdateSounds();
    }

 
    /// <summary>
    /// Destroys each one-shot source once it stops; looping sources stay until StopSound.
    /// </summary>
    private void UpdateSounds()
    {
        if (saPair.Count == 0)
            return;

        deleteSA.Clear();
        for (var it = saPair.GetEnumerator(); it.MoveNext();)
        {
            if (!it.Current.Value.isPlaying)
            {
                Destroy(it.Current.Value);
                deleteSA.Add(it.Current.Key);
            }
        }
        foreach (var item in deleteSA)
        {
            saPair.Remove(item);
        }
    }
    public void StopAndPlaySound(string soundName)
    {
        StopSound(soundName);
        PlaySound(soundName, false);
    }
    public void PlaySound(string soundName,bool isLoop = false)
    {
        if (SettingManager.Instance.IsSFXOff)
            return;
        // if same sound is playing. 
        if (saPair.ContainsKey(soundName))
            return;

        if (ConfigManager.inst.DB_Audio == null)
            return;
        
        // get audio clip
        AudioClip audio= null;
        // if not exist in cache.
        if(!audioCache.TryGetObject(soundName,out audio))
        {
            AudioData ad = ConfigManager.inst.DB_Audio.GetData(soundName);
            if (ad == null)
                return;
            // A clip that fails to load is not cached, so later calls retry the load.
            audio = AssetManager.Instance.HandyLoad(ad.fullname, null) as AudioClip;
            if (audio == null)
                return;
            audioCache.AddObject(soundName, audio);
        }
        

        // Play the sound and create new audio source to play the same ausio which need play together.
        AudioSource newAudioSource = gameObject.AddComponent<AudioSource>();
        newAudioSource.clip = audio;
        newAudioSource.loop = isLoop;
        newAudioSource.Play();
        saPair.Add(soundName, newAudioSource);
    }

    public void StopSound(string soundName)
    {
        AudioSource audioSource = null;
        if (saPair.TryGetValue(soundName,out audioSource))
        {
            audioSource.Stop();
            Destroy(saPair[soundName]);
            saPair.Remove(soundName);
        }
    }

    public void PlayBGM(string bgmName)
    {
        // The name is stored before the mute check so turning music on later can play it.
        musicName = bgmName;
        if (SettingManager.Instance.IsMusicOff)
            return;
        if (null == BGMAudioSource)
        {
            throw new ArgumentException("lost of audio source for bgm");
        }
        AudioData ad = ConfigManager.inst.DB_Audio.GetData(bgmName);
        if (ad == null)
            return;
        // The previous track is unloaded only after the new one loads; if requests overlap, the
        // last callback to finish wins.
        AssetManager.Instance.LoadAsync(ad.fullname, (obj, ret) => {
            if (ret)
            {
                BGMAudioSource.clip = obj as AudioClip;
                BGMAudioSource.Play();
                if (oldBGM != null)
                {
                    AssetManager.Instance.UnLoadAsset(oldBGM);
                }
                // Remembered so the next successful load can release this asset.
                oldBGM = ad.fullname;
            }
        });
        
    }

    private string oldBGM;
    

    public void StopCurrentBGM()
    {
        BGMAudioSource.Stop();
        BGMAudioSource.clip = null;
    }
}
