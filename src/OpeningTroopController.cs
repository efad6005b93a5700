/*
 * Drives one scripted march for the opening cinematic. Init creates an army view under
 * _modelsParent, and once the view is ready GenerateTroops fills the march data md, which Update,
 * AttackTarget, CalcPoint and CreatePath all read. BeginMove waits begintime seconds, switches the
 * state to Move and lays a path. Update then slides the army from source to a point short of
 * target over movetime seconds. After that the state goes to Action if needAttack is set, which
 * plays the attack once, and returns to None.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OpeningTroopController : MonoBehaviour {
	public enum PathType {
		None = 0,
		Player,
		Ally,
		Enemy,
	}

	/// <summary>
	/// Move is advanced in Update on each frame. Action is handled in the same Update call that
	/// ends the move, so the attack starts on the frame the troops arrive.
	/// </summary>
	enum TroopState {
		None = 0,
		Move,
		Action,
	}

	public Transform _modelsParent;
	public Transform target;
	public Transform source;
	public bool needInit = false;

	public float movetime = 1;
	public float begintime = 1;
	public bool hasCavalry = true;
	public bool hasRanged = true;
	public bool hasInfantry = true;
	public bool hasSiege = true;
	public bool hasDragon = false;
	public DB.DragonData.Tendency dragonType;
	public bool needAttack = true;
	/// <summary>
	/// Distance kept between the arrival point and target; also passed as the attack radius.
	/// </summary>
	public float CITY_RADIUS = 2f;
	private float beginMoveTime;

	public GameObject PathPlayer;
	public GameObject PathAlly;
	public GameObject PathEnemy;

	public PathType pt;

	[HideInInspector]
	private MarchView _marchView;
	private MarchViewControler.Data md;
	private TroopState ts = TroopState.None;

	// Use this for initialization
	void Start () {
		// With needInit set, the view is built at Start and its animators are paused, so BeginMove
		// only wakes them instead of building the view again.
		if (needInit) {
			Init ();
		}
	}

	public void Init() {
		//build marchviewcontroller
		GameObject tsobj = new GameObject ();
		tsobj.transform.parent = _modelsParent;
		tsobj.transform.localPosition = Vector3.zero;
		_marchView = tsobj.AddComponent<ArmyView> ();
		tsobj.name = "army";
		_marchView.Init (() => {
			GenerateTroops();
		});
	}


	// Update is called once per frame
	void Update () {
		if (ts == TroopState.Move) {
			// Fraction of movetime elapsed. For example, movetime 2 and 1 s in gives 0.5, halfway.
			// Vector3.Lerp clamps values above 1, and the check below snaps the army to the exact
			// end point.
			double partialTime = (Time.time - beginMoveTime) / movetime;
			_marchView.transform.position = Vector3.Lerp(md.startPosition, md.moveTargetPosition, (float)partialTime);
			if (Time.time - beginMoveTime >= movetime) {
				_marchView.transform.position = md.moveTargetPosition;
				if(needAttack) {
					ts = TroopState.Action;
				}
				else {
					ts = TroopState.None;
				}

			}
		}
		if (ts == TroopState.Action) {
			AttackTarget();
			ts = TroopState.None;
		}
	}

	void GenerateTroops() {
		md = new MarchViewControler.Data ();

		DB.TroopsInfo ti;
		ti = new DB.TroopsInfo ();
		ti.troops = new Dictionary<string, Unit>();
		Unit cavarly;
		if (hasCavalry) {
			// Every group is level 10 with 100000 units, keyed as class_t10. With all four flags
			// off, the troops dictionary stays empty.
			cavarly = new Unit ("cavalry", 10, 100000);
			ti.troops.Add ("cavalry_t10", cavarly);
		}
		if (hasRanged) {
			cavarly = new Unit ("ranged", 10, 100000);
			ti.troops.Add ("ranged_t10", cavarly);
		}
		if (hasInfantry) {
			cavarly = new Unit ("infantry", 10, 100000);
			ti.troops.Add ("infantry_t10", cavarly);
		}
		if (hasSiege) {
			cavarly = new Unit ("siege", 10, 100000);
			ti.troops.Add ("siege_t10", cavarly);
		}
		md.troops = ti;

		md.startPosition = source.position;
		md.endPosition = target.position;
		// Stops CITY_RADIUS short of target along the source-to-target line. For example, source
		// (0,0,0), target (10,0,0) and radius 2 give (8,0,0).
		md.moveTargetPosition = this.CalcPoint (md.endPosition, -1);
		md.startTime = 0f;
		md.endTime = movetime;

		_marchView.Setup (md, true, () => {
			_marchView.Show();
			this.transform.position = md.startPosition;
			_marchView.Rotate(md.dirV3);
			Utils.SetLayer(_marchView.gameObject, LayerMask.NameToLayer(("Cinematic")));
			// Half a second after setup the animators are paused, so the troops stand still until
			// ShiftAnimator(true) runs.
			Utils.ExecuteInSecs(0.5f, () => {
				ShiftAnimator(false);
			});
		});
	}

	public void ShiftAnimator(bool sts) {
		// Outside a running opening cinematic this does nothing, and the animators keep their
		// current state.
		if (!OpeningCinematicManager.Instance.IsRunning) {
			return;
		}
		Animator[] ans = GetComponentsInChildren<Animator> ();
		if (ans != null) {
			foreach (Animator item in ans) {
				item.enabled = sts;
			}
		}
	}

	public IEnumerator BeginMove() {
		// Runs as a coroutine; PresureController starts it with StartCoroutine. The begintime
		// delay comes before the view is built or woken.
		yield return new WaitForSeconds (begintime);
		if (!needInit) {
			Init ();
		} else {
			ShiftAnimator(true);
		}
		ts = TroopState.Move;
		beginMoveTime = Time.time;
		CreatePath ();
	}

	void AttackTarget() {
		float radius = 0f;
		Vector3 delta = GetDeltaPosition (out radius);
		_marchView.Action (0, delta, radius);
		Utils.SetLayer(_marchView.gameObject, LayerMask.NameToLayer(("Cinematic")));
	}

	Vector3 CalcPoint(Vector3 point, int dir) {
		Vector3 newP;
		float radius = 0f;
		Vector3 delta = GetDeltaPosition (out radius);
		newP = point + dir * delta;
		return newP;
	}

	/// <summary>
	/// Unit vector from start to end, scaled to CITY_RADIUS, with radius also set to CITY_RADIUS.
	/// If start and end coincide, Normalize gives zero, so the offset is zero.
	/// </summary>
	Vector3 GetDeltaPosition(out float radius) {
		Vector3 delta = md.endPosition - md.startPosition;
		delta.Normalize ();
		radius = CITY_RADIUS;
		Vector3 newDelta = delta * radius;
		return newDelta;
	}

	public void CreatePath() {
		GameObject path = null;
		if (pt == PathType.Player) {
			path = MapUtils.Instantiate ("Prefab/Kingdom/MarchPathPlayer");
		} else if (pt == PathType.Ally) {
			path = MapUtils.Instantiate ("Prefab/Kingdom/MarchPathAlly");
		} else if (pt == PathType.Enemy) {
			// When IsDaltonOff is set, the usual enemy path prefab is used; otherwise the Dalton
			// prefab is used.
			if (SettingManager.Instance.IsDaltonOff) {
				path = MapUtils.Instantiate ("Prefab/Kingdom/MarchPathEnemy");
			} else {
				path = MapUtils.Instantiate ("Prefab/Kingdom/PathEnemyDalton");
			}
		} else if (pt == PathType.None) {
			return;//don't need path
		}
		MarchPathScroll mps = path.GetComponent<MarchPathScroll> ();
		// The path spans md.startPosition to md.endPosition, is also given this transform, and
		// takes this object's layer.
		mps.SetPath (md.startPosition, md.endPosition, this.transform);
		Utils.SetLayer(path, gameObject.layer);
	}

	public void ReleaseTroops() {
		// The guard makes a second call, or a call before Init, do nothing. _marchView is cleared
		// after disposal.
		if (_marchView != null && _marchView.gameObject != null) {
			_marchView.Dispose ();
			GameObject.Destroy(_marchView.gameObject);
			_marchView = null;
		}
	}
}
