/*
 * Plays a scripted attack march toward a target for the tower show. It spawns an army view under
 * the models parent, fills it with troops and an optional dragon read from the show manager's
 * parameters, slides it from source toward target, and triggers one attack on arrival. Init builds
 * the view, and through the view's init callback GenerateTroops fills the shared march data md.
 * BeginMove, run as a coroutine, starts the move clock and draws a path, and Update drives a None,
 * Move, Action state machine off that clock. Every later step reads md, so GenerateTroops must
 * have run before movement, CreatePath or AttackTarget use it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MerlinTowerAttackTroopController : MonoBehaviour 
{
	public Transform _modelsParent;
	public Transform target;
	public Transform source;
	public float movetime = 1.0f;
	public float begintime = 1.0f;
	/// <summary>
	/// When true the army is built in Start and BeginMove later re-enables its animators; when
	/// false the build is deferred to BeginMove.
	/// </summary>
	public bool needInit = false;
	public bool hasCavalry = true;
	public bool hasRanged = true;
	public bool hasInfantry = true;
	public bool hasSiege = true;
	public bool hasDragon = false;
	public DB.DragonData.Tendency dragonType = DB.DragonData.Tendency.NONE;
	public bool needAttack = true;

	float beginMoveTime = 0f;

	public GameObject PathPlayer;
	public GameObject PathAlly;
	public GameObject PathEnemy;

	public PathType pt = PathType.None;

	[HideInInspector] MarchView _marchView;

	private MarchViewControler.Data md;

	enum TroopState
	{
		None,
		Move,
		Action,
	};

	TroopState ts;

	void Start () 
	{
		if (needInit) 
		{
			Init ();
		}
	}

	public void Init()
	{
		GameObject army = new GameObject ();
		army.transform.parent = _modelsParent;
		army.transform.localPosition = Vector3.zero;
		_marchView = army.AddComponent<ArmyView>();
		army.name = "army";
		
		_marchView.Init(
			() =>
			{
				GenerateTroops();	
			}
			);
	}
	
	void Update () 	
	{
		if (ts == TroopState.Move) 
		{
			// Fraction of movetime elapsed. Vector3.Lerp clamps it to 0..1, so with movetime 1 and
			// 0.25 s elapsed the army is a quarter of the way, and a late frame never carries it
			// past the move target.
			double normalizedTime = (Time.time - beginMoveTime) / movetime;
			
			_marchView.transform.position = Vector3.Lerp(md.startPosition, md.moveTargetPosition, (float)normalizedTime);
			
			if (Time.time - beginMoveTime >= movetime) 
			{
				// move finished
				_marchView.transform.position = md.moveTargetPosition;
				
				if (needAttack) 
				{
					ts = TroopState.Action;
				} else 
				{
					ts = TroopState.None;
				}
			}
		}
		
		// Checked right after the Move block so an arrival attacks in the same frame; the attack
		// fires once and the state drops back to None.
		if (ts == TroopState.Action)
		{
			AttackTarget();
			ts = TroopState.None;
		}
	}
	
	
	void GenerateTroops()
	{
		md = new MarchViewControler.Data();
		
		DB.TroopsInfo ti;
		ti = new DB.TroopsInfo ();
		ti.troops = new Dictionary<string, Unit>();
		
		// Each key is a unit statistics id and each value a troop count; an entry is skipped if
		// its id has no config row or its count does not parse as an int.
		Hashtable h = MerlinTowerAttachShowManager.Instance.Param.troops;
		if (h != null) 
		{
			var enums = h.Keys.GetEnumerator();
			// trooptype trooplevel num
			while (enums.MoveNext()) 
			{
				string id = enums.Current.ToString();
				Unit_StatisticsInfo u = ConfigManager.inst.DB_Unit_Statistics.GetData(id);
				
				
				string value = h[enums.Current].ToString();
				int count = 0;
				if (u != null && int.TryParse(value, out count)) {
					Unit unit = new Unit(u.Type, u.Troop_Tier, count);
					// Dictionary.Add throws if this unit ID is already present.
					ti.troops.Add(u.ID, unit);	
				}				
			}
		}

		md.troops = ti;

		if (MerlinTowerAttachShowManager.Instance.Param != null && MerlinTowerAttachShowManager.Instance.Param.dragon != null && MerlinTowerAttachShowManager.Instance.Param.dragon.isDragonIn) 
		{
			DB.MarchData md2 = new DB.MarchData ();
			md2.dragon = MerlinTowerAttachShowManager.Instance.Param.dragon;
			
			md.marchData = md2;
		}

		md.startPosition = source.position;
		md.endPosition = target.position;
		// Stops CITY_RADIUS short of the target along the march line: start (0,0,0), end (10,0,0)
		// and radius 2 give a move target of (8,0,0). Start and end must already be set, because
		// CalcPoint takes its direction from them.
		md.moveTargetPosition = CalcPoint(md.endPosition, -1);	
		md.startTime = 0;
		md.endTime = movetime;
		// The setup callback shows and orients the army, then freezes its animators after 0.5 s;
		// only the needInit path of BeginMove turns them back on.
		_marchView.Setup(md, true, () =>
	                 {
						if(null != _marchView)
						{
							_marchView.Show();
							transform.position = md.startPosition;
							_marchView.Rotate(md.dirV3);
							Utils.SetLayer(_marchView.gameObject, LayerMask.NameToLayer("Actor"));
							Utils.ExecuteInSecs(0.5f, () => 
							{ 
							ShiftAnimator(false);	
							});
						}
	                 });
	}

	public void ShiftAnimator(bool sts)
	{
		// Does nothing while the show manager is not running, so a timer firing after the show
		// ends leaves the animators as they are.
		if (!MerlinTowerAttachShowManager.Instance.IsRunning)
			return;

		Animator[] animators = this.GetComponentsInChildren<Animator> ();
		if (animators != null) 
		{
			foreach (Animator one in animators) 
			{
				one.enabled = sts;
			}
		}
	}
	
	public IEnumerator BeginMove()
	{
		yield return new WaitForSeconds(begintime);	
		//is monster model inited?
		if (!needInit) 
		{
			Init ();	
		}
		else
		{
			ShiftAnimator (true);	
		}

		ts = TroopState.Move;
		beginMoveTime = Time.time;
		
		CreatePath ();
	}

	public enum PathType
	{
		None,
		Player,
		Ally,
		Enemy,
	}

	void AttackTarget()
	{
		float radius = 0f;
		Vector3 deltaPoint = GetDeltaPosition (ref radius);
		AudioManager.Instance.PlaySound("sfx_march_attacking", false);
		_marchView.Action (0, deltaPoint, radius);
		Utils.SetLayer (_marchView.gameObject, LayerMask.NameToLayer ("Actor"));
		MerlinTowerAttachShowManager.Instance.PlayMonsterAnimation("Attack");
	}
	
	public float CITY_RADIUS = 2f;

	/// <summary>
	/// Shifts point by dir times an offset of length CITY_RADIUS along the march line; dir -1 pulls
	/// it back toward the source.
	/// </summary>
	Vector3 CalcPoint(Vector3 point, int dir)
	{
		Vector3 res;
		
		float radius = 0;	
		Vector3 offset = GetDeltaPosition(ref radius);
		
		res = point + dir * (offset);
		
		return res;
	}

	Vector3 GetDeltaPosition(ref float radius)
	{
		// When start and end coincide, Unity's Normalize yields a zero vector, so the offset is
		// zero and the move target equals the end point.
		Vector3 direction = md.endPosition - md.startPosition;
		direction.Normalize();

		radius = CITY_RADIUS;
		Vector3 offset = direction * (radius);

		return offset;
	}

	public void CreatePath()
	{
		GameObject go = null;
		if (pt == PathType.Player)
		{
			go = MapUtils.Instantiate ("Prefab/Kingdom/MarchPathPlayer");
		}else if (pt == PathType.Ally)
		{
			go = MapUtils.Instantiate ("Prefab/Kingdom/MarchPathAlly");
		}else if (pt == PathType.Enemy)
		{
			if(SettingManager.Instance.IsDaltonOff == true)
			{
				go = MapUtils.Instantiate("Prefab/Kingdom/MarchPathEnemy");
			}
			else
			{
				go = MapUtils.Instantiate("Prefab/Kingdom/PathEnemyDalton");
			}
		} else 
		{
			return;
		}

		if (go == null) 
		{
			return;
		}
		
		MarchPathScroll mps = go.GetComponent<MarchPathScroll> ();
		if (mps == null) 
		{
			return;	
		}

		if (!gameObject)
			return;

	    // The path spans the full start and end points, not the shortened move target, and takes
	    // this object's layer.
	    mps.SetPath(md.startPosition, md.endPosition, transform);
        Utils.SetLayer(go, gameObject.layer);
	}

	public void ReleaseTroops()
	{
		// Disposes and destroys the army, then nulls the reference so repeated calls do nothing.
		if (_marchView != null && _marchView.gameObject != null) 
		{
			_marchView.Dispose();
			Destroy(_marchView.gameObject);
			_marchView = null;
		}
	}
}
