/*
 * Singleton that starts and ends the opening cinematic. Startup loads three bundles and plays the
 * cinematic for Basic or NoRally; for NoCinematic it ends it at once. Playing loads the board
 * prefab and puts three things under it: the terrain and effects, unless the environment setting
 * is off, and the city. The city's callback links the dragon, hides the splash screen and starts
 * camera action 1, and a skip button goes under the overlay camera. Terminate stores ockey so
 * later runs outside the editor go straight to Terminate. It then tears down the board, the skip
 * button and every 2D UI child whose name contains "Opening", fires onOpeningCinematicTerminate
 * and shows the splash screen again.
 */
using UnityEngine;
using System;
using UI;

public class OpeningCinematicManager : MonoBehaviour {
	const string vfxpath = "Prefab/OpeningCinematic/OpeningVFXRoot";
	const string citypath = "Prefab/OpeningCinematic/OpeningCity";
    public const string ockey = "openingcinematic";
    private static OpeningCinematicManager _instance;
    /// <summary>
    /// Finds the scene's instance on first use and caches it; throws ArgumentException when none
    /// exists.
    /// </summary>
    public static OpeningCinematicManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<OpeningCinematicManager>();

                if (null == _instance)
                {
                    throw new System.ArgumentException("OpeningCinematicManager hasn't been created yet.");
                }
            }

            return _instance;
        }
    }
    
    const string boardpath = "Prefab/OpeningCinematic/OpeningCinematicBaseboard";
    const string terrainpath = "Prefab/OpeningCinematic/OpeningTerrain";
    const string skippath = "Prefab/OpeningCinematic/OpeningSkip";
    
    /// <summary>
    /// Only NoCinematic changes what Startup does: Basic and NoRally both play the cinematic.
    /// </summary>
    public enum ResolutionType
    {
        NoCinematic = 0,
        Basic = 1,
        NoRally = 2,
    }
    
    bool isRunning;
    public bool IsRunning
    {
        get { return isRunning; }
    }
    
    ResolutionType resolution = ResolutionType.Basic;
    public ResolutionType Resolution
    {
        get { return resolution; }
        set { resolution = value; }
    }
    
    public OpeningCinematicController board;
    GameObject skipBtn;

    public Action onOpeningCinematicTerminate;
    
    public void Startup()
    {
        isRunning = true;

        BundleManager.Instance.LoadBasicBundle("static+troops");
        BundleManager.Instance.LoadBasicBundle("static+kingdom_tiles");
        BundleManager.Instance.LoadBasicBundle("static+kingdom_buildings");

        if (Resolution == ResolutionType.Basic || Resolution == ResolutionType.NoRally)
            PlayOpeningCinematic();
        else
            Terminate();

    }
    
    public void Terminate()
    {
        isRunning = false;

        PlayerPrefsEx.SetInt(ockey, 1);
        
        if(null != board)
        {
            board.Dispose();
            Destroy(board.gameObject);
        }
        
        if(null != skipBtn)
        {
            // Detached before Destroy, which only runs at frame end, so the overlay stops holding
            // it this frame.
            skipBtn.transform.parent = null;
            Destroy(skipBtn);
        }

        Transform canvas = UIManager.inst.ui2DCamera.transform;
        var childCount = canvas.childCount;
        // Walks backwards because reparenting a child removes it from the canvas and shifts the
        // later indexes.
        for(int i = childCount - 1; i >= 0; i--)
        {
            Transform child = canvas.GetChild(i);
            if(child.name.Contains("Opening"))
            {
                child.parent = null;
                Destroy(child.gameObject);
            }
        }
        if (onOpeningCinematicTerminate != null)
        {
            onOpeningCinematicTerminate();
        }
        //ready for splashscreen
        UIManager.inst.splashScreen.gameObject.SetActive(true);
    }
    
    public void PlayOpeningCinematic()
    {
        bool playIntro = true;
        // In the editor the cinematic always plays; elsewhere only while ockey has not been
        // stored, which both Terminate and OpeningSkip do.
        if(!Application.isEditor) {
            playIntro = !PlayerPrefsEx.HasKey(ockey);
        }
        if(playIntro)
        {
			AudioManager.Instance.PlayBGM("bgm_loading2");
			AssetManager.Instance.LoadAsync(boardpath,
			(objboard,retboard)=>{

				GameObject boardGo = (GameObject.Instantiate(objboard) as GameObject);
				AssetManager.Instance.UnLoadAsset(boardpath);

				board = boardGo.GetComponent<OpeningCinematicController>();
				// Terrain and effects are skipped when the environment setting is off; the city
				// and the skip button load either way.
				if(!SettingManager.Instance.IsEnvironmentOff) {
					AssetManager.Instance.LoadAsync(terrainpath,
					(objterrain,retterrain)=>{
						
						GameObject terrainGo = Utils.DuplicateGOB(objterrain as GameObject,boardGo.transform);
						terrainGo.transform.localScale = Vector3.one;
						AssetManager.Instance.UnLoadAsset(terrainpath);
						
					});
					
					AssetManager.Instance.LoadAsync(vfxpath,
					(objvfx,retvfx)=>{
						
						GameObject vfxGo = Utils.DuplicateGOB(objvfx as GameObject,boardGo.transform);
						vfxGo.transform.localScale = new Vector3(100f, 100f, 1f);

						AssetManager.Instance.UnLoadAsset(vfxpath);
						
					});
				
				}

                AssetManager.Instance.LoadAsync(citypath,
                    (objcity, retcity) =>
                    {

                        GameObject cityGo = Utils.DuplicateGOB(objcity as GameObject, boardGo.transform);
                        cityGo.transform.localScale = Vector3.one;
                        // The controller needs odc set before camera action 2 reaches BeginAttack.
                        board.odc = cityGo.GetComponentInChildren<OpeningDragonController>();
                        
						UIManager.inst.splashScreen.gameObject.SetActive(false);

						board.PlayAction(1);

                        AssetManager.Instance.UnLoadAsset(citypath);

                    });
				
				
				AssetManager.Instance.LoadAsync(skippath,
					(objskip,retskip)=>{
				
						skipBtn = Utils.DuplicateGOB(objskip as GameObject,UIManager.inst.ui2DOverlayCamera.transform);
						AssetManager.Instance.UnLoadAsset(skippath);
					});
			});
        }
        else
        {
            Terminate();
        }
    }
}
