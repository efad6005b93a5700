/*
 * Keeps five boolean preferences in a lazily created singleton and persists them through
 * PlayerPrefsEx. Each setter acts only on a real change: it stores the value, rewrites every flag
 * with Save, then raises OnSettingChanged through Notify. Init loads the flags only once
 * setting_init has been written by an earlier Save. Until then the field defaults apply: the
 * Dalton and priority-selection flags are true and the other three are false.
 */
using UI;
using System;
using QuadaNo;

public class SettingManager {
    private static SettingManager _instance;
    private bool _isMusicOff;
    private bool _isSFXOff;
    private bool _isEnvironmentOff;
    private bool _isDaltonOff = true;
    private bool _isPrioritySelectionOff = true; 

    public static SettingManager Instance {
        get {
            if (_instance == null)
                _instance = new SettingManager();
            return _instance;
        }
    }

    /// <summary>
    /// Writes all flags on every change, as 1 for true and 0 for false, and marks setting_init so
    /// that Init reads them the next time.
    /// </summary>
    void Save() {
        PlayerPrefsEx.SetInt("setting_init",1);
        PlayerPrefsEx.SetInt("music_play", _isMusicOff ? 1 : 0);
        PlayerPrefsEx.SetInt("sfx_play", _isSFXOff ? 1 : 0);
        PlayerPrefsEx.SetInt("environment", _isEnvironmentOff ? 1 : 0);
        PlayerPrefsEx.SetInt("dalton_mode", _isDaltonOff ? 1 : 0);
        PlayerPrefsEx.SetInt("priority_selection",_isPrioritySelectionOff ? 1:0);
    }

    /// <summary>
    /// Runs after Save, so subscribers see values that are already persisted.
    /// </summary>
    void Notify() {
        if (this.OnSettingChanged != null) {
            this.OnSettingChanged( );
        }
    }

	public bool IsSFXOff {
		get { return _isSFXOff; }
		set {
			if (_isSFXOff != value) {
                _isSFXOff = value;
                Save();
                Notify();
			}
		}
	}

	public bool IsMusicOff {
		get { return _isMusicOff; }
		set {
			if (_isMusicOff != value) {
                _isMusicOff = value;
                Save();
                Notify();
			}
		}
    }

    public bool IsEnvironmentOff {
        get { return _isEnvironmentOff; }
        set {
            if (_isEnvironmentOff != value) {
                _isEnvironmentOff = value;
                Save();
                Notify();
            }
        }
    }

    public bool IsPrioritySelectionOff
    {
        get { return _isPrioritySelectionOff;}
        set
        {
            if (_isPrioritySelectionOff != value)
            {
                _isPrioritySelectionOff = value;
                Save();
                Notify();
            }
        }
    }

    public bool IsDaltonOff {
        get { return _isDaltonOff; }
        set {
            if (_isDaltonOff != value) {
                _isDaltonOff = value;
                Save();
                Notify();
            }
        }
    }

	public event Action OnSettingChanged;

	public void Init() {
        int init = PlayerPrefsEx.GetInt("setting_init");
        if (init > 0)
        {
            _isMusicOff = PlayerPrefsEx.GetInt("music_play") > 0;
            _isSFXOff = PlayerPrefsEx.GetInt("sfx_play") > 0;
            _isEnvironmentOff = PlayerPrefsEx.GetInt("environment") > 0;
            _isDaltonOff = PlayerPrefsEx.GetInt("dalton_mode") > 0;
            // A missing dalton_mode or priority_selection key restores the default true instead of
            // keeping the value read.
            if (!PlayerPrefsEx.HasKey("dalton_mode"))
            {
                _isDaltonOff = true;
            }
            if(PlayerPrefsEx.HasKey("priority_selection"))
            {
                _isPrioritySelectionOff = PlayerPrefsEx.GetInt("priority_selection") > 0;     
            }
            else
            {
                _isPrioritySelectionOff = true;
            }
        }
	}
}
