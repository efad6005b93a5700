/*
 * Moves one army view carrying a level-30 dragon from source toward target and has it attack.
 * BeginMove calls Init, which adds an ArmyView under _modelsParent. The view's init callback then
 * builds the march data in GenerateTroops and scales the models. Update interpolates the position
 * over movetime seconds, stops CITY_RADIUS short of the target, and on arrival attacks once before
 * going idle. ReleaseTroops disposes and destroys the view.
 */
using UnityEngine;

public class OpeningDragonController : MonoBehaviour
{
    enum TroopState
    {
        None,
        Move,
        Action,
    }

    public const float CITY_RADIUS = 2f;

    public Transform _modelsParent;
    public float scale;

    public Transform target;
    public Transform source;
    public float movetime = 1;
    public DB.DragonData.Tendency dragonType;

    Vector3 oldpos;
    float beginMoveTime;

	[HideInInspector]
    MarchView _marchView;

	MarchViewControler.Data md;
    TroopState ts;

    public void Init()
    {
		GameObject go = new GameObject();
		go.transform.parent = _modelsParent;
		go.transform.localPosition = Vector3.zero;
		_marchView = go.AddComponent<ArmyView>();
		
        go.name = "army";

        _marchView.Init(() => {
            GenerateTroops();
            _modelsParent.transform.localScale = new Vector3(scale, scale, scale);
		});
    }
	
	// Update is called once per frame
	void Update () {

        	
        if (ts == TroopState.Move)
        {
			// Fraction of movetime elapsed: with movetime 2 and 0.5 s elapsed it is 0.25, a
			// quarter of the way. Lerp clamps values above 1.
			double pos = (Time.time - beginMoveTime) / movetime;
			_marchView.transform.position = Vector3.Lerp(md.startPosition,md.moveTargetPosition,(float)pos);


			// When the time is up, snaps to the exact move target and switches to Action, which
			// this same Update call then handles.
			if (Time.time - beginMoveTime >= movetime)
			{
				_marchView.transform.position = md.moveTargetPosition;
				ts = TroopState.Action;

			}
			else
			{
				oldpos = _marchView.transform.position;
			}


        }
        if (ts == TroopState.Action)
        {
			AttackTarget();
        	ts=TroopState.None;
        }
	}

	private void GenerateTroops()
	{
        md = new MarchViewControler.Data();
		DB.MarchData d = new DB.MarchData();

		DB.DragonInfo dragoninfo = new DB.DragonInfo ();
		dragoninfo.level = 30;
		dragoninfo.tendency = dragonType;
		
		d.dragon = dragoninfo;
		
		md.marchData = d;
		md.startPosition = source.position;
		md.endPosition = target.position;
		// Stops short of the target by CITY_RADIUS along the path: start (0,0,0) and end (10,0,0)
		// give delta (2,0,0) and a move target of (8,0,0).
		md.moveTargetPosition = CalcPoint(md.endPosition, -1);
		md.startTime = 0;
		md.endTime = movetime;

        _marchView.Setup(md, true, () =>
        {
            _marchView.Show();

            transform.position = md.startPosition;

            _marchView.Rotate(md.dirV3);
			Utils.SetLayer(_marchView.gameObject, LayerMask.NameToLayer("Cinematic"));
		});

	}

    public void BeginMove()
    {
        Init();
		ts=TroopState.Move;
		beginMoveTime=Time.time;
        oldpos = _marchView.transform.position;
    }
	/// <summary>
	/// Passes the direction scaled to CITY_RADIUS, and that radius, to the view's action, then
	/// applies the Cinematic layer to the view again.
	/// </summary>
	private void AttackTarget()
	{   
		float radius = 0;
		Vector3 delta = GetDeltaPosition(ref radius);
       _marchView.Action(0,delta,radius);
		Utils.SetLayer(_marchView.gameObject, LayerMask.NameToLayer("Cinematic"));

    }
    Vector3 CalcPoint(Vector3 point, int dir)
    {
		Vector3 result;
        float radius = 0;
        Vector3 delta = GetDeltaPosition(ref radius);
        result = point + dir * delta;
        return result;
    }

    /// <summary>
    /// Unit direction from start to end times CITY_RADIUS; the radius is also returned through the
    /// ref parameter. Reads md, which GenerateTroops sets.
    /// </summary>
    Vector3 GetDeltaPosition(ref float radius)
    {
        Vector3 delta = md.endPosition - md.startPosition;
		delta.Normalize();
		radius = CITY_RADIUS;
        delta = delta * radius;
        return delta;
    }
	
	/// <summary>
	/// Checks both the view and its GameObject before disposing; clearing _marchView makes repeated
	/// calls do nothing.
	/// </summary>
	public void ReleaseTroops()
    {
        if(null != _marchView && null != _marchView.gameObject)
        {
            _marchView.Dispose();
            Destroy(_marchView.gameObject);
            _marchView = null;
        }
    }
}
