/*
 * Runs the attack cutscene shown when the player fights a tower monster. A lazily created
 * singleton, kept alive across scenes by a DontDestroy component, holds the state. Startup stores
 * the parameters and tower data and sets isRunning. PlayAttackShow then loads the baseboard, the
 * monster stage inside it and the tower's monster model in a nested chain of async loads, and
 * starts a timer that ends the show by closing the top popup. The board and stage callbacks return
 * early once Terminate has cleared isRunning. IsWin must be set before the end timer fires,
 * because the timer reads it.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The whole object is passed to AttackShowTargetMonster.FeedData when the stage loads.
/// </summary>
public class MerlinTowerAttackShowPara
{
	public string targetName;
	public DB.DragonInfo dragon;
	public Hashtable troops;
}

public class MerlinTowerAttachShowManager : MonoBehaviour 
{
	const string ATTACK_VFX_PATH = "Prefab/MerlinTower/fx_crystalmonster_bingci_attack";
	const string boardpath = "Prefab/AnniversaryAttackShow/MerlinTowerAttackShowBaseboard";
	const string terrainpath = "Prefab/AnniversaryAttackShow/AttackShowTerrain";
	const string monsterPath = "Prefab/AnniversaryAttackShow/AttackShowMonster";

	private static MerlinTowerAttachShowManager _instance;
	bool isRunning = false;
	MerlinTowerAttackShowPara _para;

	GameObject monsterModel;
	GameObject exploreFx;
	bool isWin;

	/// <summary>
	/// On first access this creates a new GameObject that carries the manager plus a DontDestroy
	/// component, so later calls return that same instance.
	/// </summary>
	public static MerlinTowerAttachShowManager Instance
	{
		get
		{
			if (null == _instance)
			{
				GameObject obj = new GameObject();
				_instance = obj.AddComponent<MerlinTowerAttachShowManager>();
				obj.AddComponent<DontDestroy>();
				obj.name = "MerlinTowerAttachShowManager";				
				if (null == _instance)
				{
					throw new System.ArgumentException("MerlinTowerAttachShowManager hasn't been created yet.");
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// 正在攻击
	/// </summary>
	public bool IsRunning
	{
		get { return isRunning; }
	}

	/// <summary>
	/// dragon/enemy info
	/// </summary>
	public MerlinTowerAttackShowPara Param
	{
		get { return _para; }
	}

	public bool IsWin
	{
		get
		{ 
			return isWin; 
		}
		set
		{
			isWin = value;
		}
	}

    Coroutine _attackShowCoroutine;
    UserMerlinTowerData towerData;
	/// <summary>
	/// A null para returns without changing any state. Otherwise isRunning must be true before
	/// PlayAttackShow, because the load callbacks bail out when it is false.
	/// </summary>
	public void Startup(MerlinTowerAttackShowPara para, UserMerlinTowerData data)
	{
		if (null == para)
			return;
		
		_para = para;
        towerData = data;

        isRunning = true;
		
		PlayAttackShow();
	}

	/// <summary>
	/// Every teardown step is null-checked, so Terminate can run before the board or monster has
	/// finished loading. The pending end timer is not touched here.
	/// </summary>
	public void Terminate()
	{
		isRunning = false;
		
		AudioManager.Instance.StopSound("sfx_march_attacking");

		AudioManager.Instance.PlayBGM("bgm_city2");
		
		if(null != _attackShowTargetMonster)
			_attackShowTargetMonster.Dispose();
		
		if (null != board)
		{
			board.Dispose();
			Destroy(board.gameObject);
		}

		if(null != skipBtn)
		{
			skipBtn.transform.parent = null;
			UnityEngine.Object.Destroy(skipBtn);
		}
		
		if (null != onAttackShowTerminate)
			onAttackShowTerminate();
	}


	public MerlinTowerAttackShowController board;
	
	GameObject skipBtn;
	AttackShowTargetMonster _attackShowTargetMonster;
	public void PlayAttackShow()
	{
		AssetManager.Instance.LoadAsync(boardpath, (obj, ret) => {
			if (!isRunning)
				return;
			
			// The board asset is unloaded right after it has been instantiated.
			var go = UnityEngine.Object.Instantiate(obj) as GameObject;
			AssetManager.Instance.UnLoadAsset(boardpath);
			board = go.GetComponent<MerlinTowerAttackShowController>();
			var camera = board.GetComponentInChildren<Camera>();
			// Once battletime runs out, a win plays Death and then closes the popup 2s later; a
			// loss closes it at once. StopAttackShowCoroutine stops whichever timer is pending.
			_attackShowCoroutine = Utils.ExecuteInSecs(board.battletime, () =>
			{
                if(isWin)
                {
                    PlayMonsterAnimation("Death");
                    _attackShowCoroutine = Utils.ExecuteInSecs(2f, ()=>{
                        _attackShowCoroutine = null;
                        if (!isRunning)
                            return;
                        UI.UIManager.inst.CloseTopPopup();
                    });
                }
                else
                {
                    UI.UIManager.inst.CloseTopPopup();
                }
				
			});
			
			AssetManager.Instance.LoadAsync(monsterPath, (objcity, retcity)=>{
				if (!isRunning)
					return;
				// The stage is parented under the board, and its camera is moved to the
				// DragonBattleHUD layer.
				var cgo = Utils.DuplicateGOB(objcity as GameObject, go.transform);
				cgo.transform.localScale = Vector3.one;
				_attackShowTargetMonster = cgo.GetComponentInChildren<AttackShowTargetMonster>();
				var camerac = cgo.GetComponentInChildren<Camera>();
				Utils.SetLayer(camerac.gameObject, LayerMask.NameToLayer("DragonBattleHUD"));
				_attackShowTargetMonster.FeedData(_para);
				// The model path comes from the current tower info, so towerData must be non-null
				// by the time the stage loads.
				string modelPath = towerData.CurrentTowerMainInfo.ModelPath;
				AssetManager.Instance.LoadAsync(modelPath, (objMonster, retMonster) =>{
					if(null != _attackShowTargetMonster)
					{
						monsterModel = Utils.DuplicateGOB(objMonster as GameObject, _attackShowTargetMonster.monsterNode.transform);
						monsterModel.transform.localPosition = Vector3.zero;
						monsterModel.transform.localScale = Vector3.one;
						monsterModel.transform.localRotation = Quaternion.identity;
						exploreFx = AttachAttackVfx(monsterModel);
					}
					
						// Standby is requested even when the stage is gone; PlayMonsterAnimation
						// ignores the request while no model exists.
						PlayMonsterAnimation("Standby");
					
					AssetManager.Instance.UnLoadAsset(modelPath, null, null);
				});
				
				// Troop movement starts only after the stage has loaded, not when the board
				// appears.
				board.PlayAction(1);
				
				AssetManager.Instance.UnLoadAsset(monsterPath, null, null);
			});

			// This fires once the board exists, before the stage and model have loaded; the popup
			// uses it to reveal its render texture.
			if( null != onAttackShowBegin)
			{
				onAttackShowBegin();
			}
		});
	}




	void AnimationEventCallback(AnimationEvent e)
	{
		if (e.animatorClipInfo.clip.name == "Attack")
		{
			_animationEventHandler.gameObject.SetActive(true);
		}		
	}

	/// <summary>
	/// Loads the effect prefab synchronously and parents an inactive copy at the model's origin on
	/// the model's layer. It returns null if the prefab fails to load, and ShowExploreFx accepts
	/// that.
	/// </summary>
	GameObject AttachAttackVfx(GameObject parent)
	{
		var prefab = AssetManager.Instance.HandyLoad(ATTACK_VFX_PATH, null) as GameObject;
		if (null == prefab)
			return null;
		
		var go = GameObject.Instantiate(prefab);
		go.gameObject.SetActive(false);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		go.transform.localRotation = Quaternion.identity;
		Utils.SetLayer(go, parent.layer);
		
		return go;
	}


	#region exploreFx

	public void ShowExploreFx()
	{
		// Turning the effect off and then on re-enables it even when it is already visible, so it
		// starts over.
		if (null != exploreFx)
		{
			exploreFx.SetActive(false);
			exploreFx.SetActive(true);
		}
	}
	
	public void HideExploreFx()
	{
		if (null != exploreFx)
		{
			exploreFx.SetActive(false);
		}
	}
	#endregion

	ExpAnimationEventCallback _animationEventHandler;
	
	#region attack show callback

	public Action onAttackShowTerminate;
	public Action onAttackShowBegin;
	public void StopAttackShowCoroutine()
	{
		if (null != _attackShowCoroutine)
		{
			Utils.StopCoroutine(_attackShowCoroutine);
            _attackShowCoroutine = null;
		}
	}
	#endregion

	/// <summary>
	/// Plays the clip on the first Animation component found under the model; before the model has
	/// loaded, the call does nothing.
	/// </summary>
	public void PlayMonsterAnimation(string clip)
	{
		if (null != monsterModel)
		{
			var ani = monsterModel.GetComponentInChildren<Animation>();
			if(null != ani)
			{
				ani.Play(clip);	
			}
		}
	}
}
