/*
 * Moves one marching squad along a list of waypoints and animates its sprites. StartMoving stores
 * the path, picks the squad layout for the troop type and starts an asynchronous model load.
 * OnTroopLoadFinished builds the sprite children and sets isSetuped, and only then does
 * FixedUpdate do any work. FixedUpdate waits until the start time, then walks the path one segment
 * at a time, with CalcStep preparing each segment and turning the sprites toward it. After the
 * last segment it raises troopReachDes and asks CityTroopsAnimManager to destroy it by ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CityTroopsAnimControler : MonoBehaviour
{
    /// <summary>
    /// Reciprocal of CITY_TROOPS_VELOCITY, so a distance times this gives travel time in seconds: a
    /// 250-unit leg takes 2.5 s.
    /// </summary>
    public const float ONE_OVER_CITY_TROOPS_VELOCITY = 1 / 100f;
    public const float CITY_TROOPS_VELOCITY = 100.0f;

    /// <summary>
    /// Param struct 
    /// </summary>
    public struct Parameter
    {
        public int troopsCount;
        public TroopType troopType;
        public float startTime;
        public int ID;
    }

    /// <summary>
    /// Raised once, with the troop type and the troop count from the parameter, when the squad
    /// finishes its last segment.
    /// </summary>
    public event Action<TroopType, int> troopReachDes;

    public int ID { get; private set;}
    private int MIN_POINTS_COUNT = 2;
	/// <summary>
	/// CalcStep reads consecutive pairs from this copy of the path, so it needs at least
	/// MIN_POINTS_COUNT entries.
	/// </summary>
	Vector3[] _points;
    float[] _timePoints;
    float[] _oneOverTimeLength;
    float _startTime;
    bool _startFlag;

    /// <summary>
    /// Marching troops count
    /// </summary>
    int _troopsCount;
    /// <summary>
    /// Delta between marching troops position
    /// </summary>
    Vector3[] _troopDeltaPosition;
    /// <summary>
    /// Marching troops scale
    /// </summary>
    Vector3 _troopScale;

    TroopType _troopsType;
    int _troopNumber;

    Vector3 stepStartPoint;
    Vector3 stepEndPoint;
    float stepStartTime;
    float stepOneOverTime;
    int stepIndex;
    /// <summary>
    /// Becomes true only after the models load; until then FixedUpdate returns at once and
    /// animators is null.
    /// </summary>
    bool isSetuped = false;

    Animator[] animators;

    //Speed of all troop type is the same
    private string[] TroopViewPath = { "Prefab/TroopModels/Infantry", 
                                    "Prefab/TroopModels/Archer", 
                                    "Prefab/TroopModels/Knight", 
                                    "Prefab/TroopModels/Mage",
                                    "Prefab/TroopModels/Catapult"};
    /// <summary>
    /// Offset tables indexed by sprite number in OnTroopLoadFinished; the chosen table must have at
    /// least _troopsCount entries, which the four-entry tables meet for the count of four set in
    /// StartMoving.
    /// </summary>
    private static Vector3[] troopDeltaPosition1 = { new Vector3(0, 0, 0) };
    private static Vector3[] troopDeltaPosition2 = { new Vector3(0.5f, 0, 0), new Vector3(0, 0.5f, 0.1f), new Vector3(-0.5f, 0, 0.05f), new Vector3(0, -0.5f, -0.1f) };
    private static Vector3[] troopDeltaPosition4 = { new Vector3(0.4f, 0, 0), new Vector3(0, 0.4f, 0.1f), new Vector3(-0.4f, 0, 0.05f), new Vector3(0, -0.4f, -0.1f) };

    /// <summary>
    /// Start march
    /// </summary>
    /// <param name="points"></param>
    /// <param name="param"></param>
    public void StartMoving(List<Vector3> points, Parameter param)
    {
        ID = param.ID;
        // With fewer than two points there is no segment, so the method returns before any model
        // loads; the squad then never sets up, moves or reports arrival. ID is assigned before
        // this check.
        if(points.Count < MIN_POINTS_COUNT)
        {
            return;
        }

        this._points = points.ToArray();

        this._timePoints = new float[points.Count];
        this._oneOverTimeLength = new float[points.Count - 1];
        this._timePoints[0] = this._startTime = param.startTime;
        // Example: points (0,0,0), (300,0,0), (300,400,0) starting at t=10 give _timePoints 10,
        // 13, 17 and _oneOverTimeLength 1/3, 1/4. These use the full 3D distance, unlike CalcStep,
        // which ignores z.
        for (int i = 1, count = _points.Length; i < count; i++)
        {
            this._timePoints[i] = this._timePoints[i - 1] + (this._points[i] - points[i - 1]).magnitude * ONE_OVER_CITY_TROOPS_VELOCITY;
            this._oneOverTimeLength[i - 1] = 1 / (this._timePoints[i] - this._timePoints[i - 1]);
        }

        _troopsType = param.troopType;
        _troopNumber = param.troopsCount;

        // Every handled type uses four sprites; a type outside these cases keeps the current
        // layout values, which are zero sprites on a fresh component.
        switch (_troopsType)
        {
            case TroopType.class_infantry:
                _troopsCount = 4;
                _troopScale = new Vector3(0.3f, 0.3f, 0.3f);
                _troopDeltaPosition = troopDeltaPosition4;
                break;
            
            case TroopType.class_ranged:
                _troopsCount = 4;
                _troopScale = new Vector3(0.27f, 0.27f, 0.27f);
                _troopDeltaPosition = troopDeltaPosition4;
                break;
            case TroopType.class_cavalry:
                _troopsCount = 4;
                _troopScale = new Vector3(0.26f, 0.26f, 0.26f);
                _troopDeltaPosition = troopDeltaPosition2;
                break;
            case TroopType.class_artyclose:
            case TroopType.class_artyfar:
                _troopsCount = 4;
                _troopScale = new Vector3(0.19f, 0.19f, 0.19f);
                _troopDeltaPosition = troopDeltaPosition4;
                break;
        }


        CreateTroopsModel(param.troopType);
    }

    /// <summary>
    /// Prepares the segment from stepIndex to stepIndex+1 and returns false when stepIndex is
    /// already the last point. Timing restarts from the current Time.time, so any overshoot past
    /// the end of the previous segment is dropped rather than carried over.
    /// </summary>
    private bool CalcStep()
    {
        if (stepIndex >= (_points.Length - 1))
        {
            return false;
        }

        stepStartPoint = this._points[stepIndex];
        stepEndPoint = this._points[stepIndex + 1];

        Vector3 delta = stepEndPoint - stepStartPoint;
        delta.z = 0;
        Vector3 dir = delta;
        dir.Normalize();

        stepStartTime = Time.time;

        Vector3 voffset = stepEndPoint - stepStartPoint;
        voffset.z = 0;

        // Progress per second from the xy length only: a 200-unit segment gives 0.5, so it takes 2
        // s. A segment with no xy length gives an infinite rate, so the next tick's dt is not
        // below 1 and the segment is skipped.
        stepOneOverTime = CITY_TROOPS_VELOCITY / voffset.magnitude;

        for (int i = 0; i < _troopsCount; i++)
        {
            // Sprites are mirrored (negative x scale) only when heading right with dir.x above
            // 0.38, and the animator x and y get -1, 0 or 1 by the same threshold. Example: dir
            // (0.6, 0.8) mirrors and sets x=1, y=1; dir (0.2, -0.98) sets x=0, y=-1.
            animators[i].transform.localScale = new Vector3(
                        Mathf.Abs(animators[i].transform.localScale.x) *
                        ((dir.x > 0.38f) ? -1 : 1),
                        animators[i].transform.localScale.y,
                        animators[i].transform.localScale.z);
            animators[i].SetInteger("x",
                ((dir.x < -0.38f) ? -1 : (dir.x < 0.38f) ? 0 : 1));
            animators[i].SetInteger("y",
                ((dir.y < -0.38f) ? -1 : (dir.y < 0.38f) ? 0 : 1));
            animators[i].SetBool("attack", false);
        }

        return true;
    }

    public void FixedUpdate()
    {
        if(!isSetuped)
        {
            return;
        }

        if (!_startFlag)
        {
            //Move forward on start tick
            if (Time.time >= _startTime)
            {
                _startFlag = true;
                stepIndex = 0;

                CalcStep();
            }
        }
        else
        {
            // Fraction of the current segment covered: 0.5 s into a 2 s segment gives 0.25.
            float dt = (Time.time - stepStartTime)*stepOneOverTime;
            //Move forward
            if (dt < 1.0f)
            {
                transform.position = Vector3.Lerp(stepStartPoint, stepEndPoint, dt);
            }
            else
            {
                // Past the end, the next segment starts from its first point on this same tick.
                // With none left, the event fires before the manager destroys this object, so
                // handlers run while it still exists.
                stepIndex++;

                if (CalcStep())
                {
                    transform.position = stepStartPoint;
                }
                else
                {
                    if(troopReachDes != null)
                    {
                        troopReachDes(_troopsType, _troopNumber);
                    }
                    CityTroopsAnimManager.inst.DestoryTroops(ID);
                }
            }
        }

        // Copies ID into the public ID2 field on every active tick.
        ID2 = ID;
    }


    /// <summary>
    /// Create Troops model
    /// </summary>
    /// <param name="troopType"></param>
    public void CreateTroopsModel(TroopType troopType)
    {
        // The five listed types load TroopViewPath[(int)troopType], which relies on their enum
        // values matching the array order 0 to 4; any other type loads the first path. The asset
        // is unloaded right after instantiation, and a failed load leaves the squad never set up.
        switch (troopType)
        {
            case TroopType.class_infantry:
            case TroopType.class_ranged:
            case TroopType.class_cavalry:
            case TroopType.class_artyclose:
            case TroopType.class_artyfar:
                AssetManager.Instance.LoadAsync(TroopViewPath[(int)troopType], delegate (UnityEngine.Object obj, bool ret)
                {
                    if (ret)
                    {
                        OnTroopLoadFinished(obj);

                        AssetManager.Instance.UnLoadAsset(TroopViewPath[(int)troopType]);
                    }
                });
                break;
            default:
                AssetManager.Instance.LoadAsync(TroopViewPath[0], delegate (UnityEngine.Object obj, bool ret)
                {
                    if (ret)
                    {
                        OnTroopLoadFinished(obj);

                        AssetManager.Instance.UnLoadAsset(TroopViewPath[0]);
                    }
                });
                break;
        }
    }

    private void OnTroopLoadFinished(UnityEngine.Object orgTroops)
    {

        // One animator per sprite; CalcStep reads them only after isSetuped below becomes true.
        animators = new Animator[_troopsCount];

        for (int i = 0; i < _troopsCount; i++)
        {
            var newTroops = Instantiate(orgTroops) as GameObject;
            newTroops.name = ("Troop");
            newTroops.transform.parent = transform;
            newTroops.transform.localPosition = _troopDeltaPosition[i];
            newTroops.transform.localScale = _troopScale;

            // Each copy gets full alpha and the default sorting layer and order.
            SpriteRenderer sp = newTroops.GetComponent<SpriteRenderer>();
            Color c = sp.color;
            c.a = 1.0f;
            sp.color = c;

            sp.sortingLayerName = "Default";
            sp.sortingOrder = 0;

            animators[i] = newTroops.GetComponent<Animator>();
            animators[i].SetInteger("x", 1);

        }

        // Clearing _startFlag makes FixedUpdate wait for the start time and then begin at segment
        // 0.
        _startFlag = false;
        isSetuped = true;

    }

    public int ID2;
}
