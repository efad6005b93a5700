/*
 * Keeps process-wide game state in one GameDataManager component, created the first time inst is
 * read and kept across scene loads. It holds the scroll-lock and building-lock flags and a list of
 * CmdAction entries that AddCommand appends. XLAT translates text codes for the current locale
 * from a table it loads once. SFXItem pairs a name with a priority.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using Pathfinding.Serialization.JsonFx;
using UnityEngine.SceneManagement;
using TalentConfig;
using TalentTreeView;
using Door;
using TileLand;

public class SFXItem
{
    public string mName;
    public int mPriority;
    public SFXItem(string name, int priority)
    {
        mName = name;
        mPriority = priority;
    }

}

public class CmdAction
{
    public object data;
    public int counter = 1;
    public string key = string.Empty;
    public CmdAction(string _key, object _data)
    {
        data = _data;
        key = _key;
    }
}

public class GameDataManager : MonoBehaviour
{
    public static string VERSION = "1.0.67";
    public const float TILE_WIDTH = 36f;
    public const float TILE_HEIGHT = 26.64f;
    public const float TILE_HWIDTH = 18f;
    public const float TILE_HHEIGHT = 13.32f;
    private bool _lockScrolling = false;
    private bool _lockBuilding = false;

    private static GameDataManager _singleton = null;

    public string mLocale = "EN";



    public bool bLoadFonts = true;
    public bool bLoadKingdomFonts = true;

    public ArrayList mScriptCommands = new ArrayList();

    public bool mButtonDown = false;

    public int mBuildingSerialOffset = 0;

    private Hashtable _xlatTable = null;


    /// <summary>
    /// The first read builds a new GameObject, adds this component to it and marks it
    /// DontDestroyOnLoad, so every later read and every later scene gets the same instance.
    /// </summary>
    public static GameDataManager inst
    {
        get
        {
            if (null == _singleton)
            {
                GameObject go = new GameObject();
                _singleton = go.AddComponent<GameDataManager>();
                go.name = "GameDataManager";
                GameObject.DontDestroyOnLoad(go);
            }
            return _singleton;
        }

    }

    private bool bStarted = false;
    /// <summary>
    /// bStarted lets the body run only once, whether Unity calls Start first or Activate does.
    /// </summary>
    void Start()
    {
        if (bStarted)
        {
            return;
        }
        
        bStarted = true;
    }

    public void Activate()
    {
        Start();

    }


    /// <summary>
    /// Each call appends a new CmdAction with counter 1, even when the key repeats; nothing here
    /// reads or removes the entries.
    /// </summary>
    public void AddCommand(string _key, object _data)
    {
        mScriptCommands.Add(new CmdAction(_key, _data));
    }

    #region Render Resolution
    public float XX = 0.0f;
    public float YY = 0.0f;
    public float WW = 0.0f;
    public float HH = 0.0f;
    #endregion



    #region Scroll lock

    public bool IsScrollLocked()
    {
        return _lockScrolling;
    }

    public void LockScrolling()
    {
        _lockScrolling = true;
    }

    public void UnlockScrolling()
    {
        _lockScrolling = false;
    }
    #endregion


    #region Building lock

    public bool IsBuildingLocked()
    {
        return _lockBuilding;
    }

    public void LockBuilding()
    {
        _lockBuilding = true;
    }

    public void UnlockBuilding()
    {
        _lockBuilding = false;
    }
    #endregion

    public int currentDebugIndex;

    public IEnumerator CRB;

    public bool mLock2;

    public bool mTutorialLock;

    public Vector2[] DEBUGWALL = new Vector2[6];
   

    /// <summary>
    /// The first call that gets a non-empty code loads and parses the Translations asset. An empty
    /// code returns an empty string, and a code not in the table comes back unchanged. A code that
    /// is in the table but has no entry for mLocale comes back with "!!" in front, so "title" with
    /// no "EN" entry gives "!!title".
    /// </summary>
    public string XLAT(string code)
    {
        if (code.Length == 0)
        {
            return string.Empty;
        }
        if (null == _xlatTable)
        {
            string jsonContent = (AssetManager.Instance.HandyLoad("Translations", null) as TextAsset).text;
            _xlatTable = Utils.Json2Object(jsonContent, true) as Hashtable;
        }
        if (_xlatTable.ContainsKey(code))
        {

            Hashtable node = _xlatTable[code] as Hashtable;
            if (node.ContainsKey(mLocale))
            {
                return node[mLocale].ToString();
            }
            return  "!!" + code;
        }
        return code;
    }

    public static void LogEvent(string eventName)
    {
    }
}
