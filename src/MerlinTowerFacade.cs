/*
 * Static entry and exit points for the tower game mode. RequestEnter closes the UI and, when the
 * game is not already in the mode, caches the required bundles behind a loading screen whose
 * progress follows the bundle callbacks; the mode switches when loading completes. RequestExit
 * returns to city mode under a cloud cover. OnEnter, OnExit and OnReset create, destroy and
 * re-enter the MerlinTowerSystem instance.
 */
using System;
using System.Collections.Generic;
using UI;

public static class MerlinTowerFacade
{
	private const string EXTENSION = ".assetbundle";

	private static LoadingScreen.ProgressProviderFunction progressProvider;
	private static Action loadCompleteAction;

	public static MerlinTowerSystem _merlinTowerSystem = null;

	public static long RequestEnterMineIndex = 0;

	/// <summary>
	/// Bundles still pending; OnBundleLoaded removes each one as it arrives, and the loading
	/// progress is computed from what remains.
	/// </summary>
	private static List<string> AllOtaBundles = new List<string>();

	private static readonly string[] RequiredOatBundleNames = new string[] {
		"ota+merlin_tower",
		"ota+merlin_tower_monster",
		"ota+merlin_tower_floor",
	};

	public static void OnBundleLoaded(string bundleName, bool success)
	{
		if(success)
		{
			// Any ".assetbundle" suffix is stripped so the name matches the entries in
			// AllOtaBundles.
			bundleName = bundleName.Replace(EXTENSION, string.Empty);
			if(AllOtaBundles.Contains(bundleName)){
				AllOtaBundles.Remove(bundleName);
			}
		}
		else{
			Logger.Error("cache asset bundle failed: {0}", bundleName);
		}
	}

	public static void RequestEnter(bool needOpenBattlLog = false, long mineIndex = 0)
	{
		UIManager.inst.CloseAllPopup();
		UIManager.inst.CloseDlg();
		// The mine index is stored even when the game is already in tower mode.
		RequestEnterMineIndex = mineIndex;

		if ( GameEngine.Instance.CurrentGameMode != GameEngine.GameMode.MerlinTowerMode )
		{
			AllOtaBundles.Clear();

			// When assets are not loaded from bundles, the list stays empty and progress reports
			// 1.0 at once, though the bundles are still cached.
			if (AssetManager.IsLoadAssetFromBundle) {
				AllOtaBundles.AddRange(RequiredOatBundleNames);
			}

			BundleManager.Instance.onBundleLoaded += OnBundleLoaded;
			foreach(var bundleName in RequiredOatBundleNames){
				BundleManager.Instance.CacheBundle(bundleName);	
			}

			LoadingScreen.Instance.Show(2.0f, delegate
			{
				if(AllOtaBundles.Count > 0){
					// With 3 required bundles: 3 pending gives 1 - 2/3 - 0.1 ≈ 0.23, 2 pending ≈
					// 0.57, and 1 pending gives 0.9.
					return 1.0f - (AllOtaBundles.Count - 1) / ((float)RequiredOatBundleNames.Length) - 0.1f;
				}
				return 1.0f; 
			},delegate{
				GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.MerlinTowerMode;
				if(needOpenBattlLog)
				{
					MerlinTowerWarLogPop.Parameter param = new MerlinTowerWarLogPop.Parameter();
					param.PageIndex = 1;	//显示第二个页签
					UIManager.inst.OpenPopup("MerlinTower/MerlinTowerWarLogPop", param);
				}
				// The bundle callback is removed only after loading completes and the mode has
				// switched.
				BundleManager.Instance.onBundleLoaded -= OnBundleLoaded;
			});	

			LoadingScreen.Instance.SetTip (Utils.XLAT("load_scene_tip"));
			LoadingScreen.Instance.MarkHide();
		}
	}

	public static void RequestExit()
	{
		if( GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.MerlinTowerMode )
		{
			UIManager.inst.Cloud.CoverCloud(delegate{
				GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.CityMode;
			});
		}
	}

	public static void OnEnter()
	{
		// Loads and instantiates the system prefab synchronously; Setup then picks the floor or
		// kingdom HUD.
		var prefById = UnityEngine.Object.Instantiate(AssetManager.Instance.Load("Prefab/MerlinTower/MerlinTowerSystem"));
        var gameObjectSystem = prefById as UnityEngine.GameObject;
        _merlinTowerSystem = gameObjectSystem.GetComponent<MerlinTowerSystem>();
        _merlinTowerSystem.Setup();
	}

	public static void OnExit()
	{
		if(_merlinTowerSystem)
		{
            _merlinTowerSystem.Shutdown();
			UnityEngine.Object.Destroy(_merlinTowerSystem.gameObject);
			_merlinTowerSystem = null;
		}

		UIManager.inst.CloseAllPopup();
		UIManager.inst.CloseDlg();
	}

	public static void OnReset()
	{
		if( _merlinTowerSystem)
		{
			_merlinTowerSystem.EnterTower();
		}
	}
}
