/*
 * Keyboard hooks for trying out marches and parade grounds in play mode. Q and W send infantry
 * through the inspector-assigned graph, W as five staggered groups. R and T push inspector values
 * into a parade ground slot or into the shared ParadeGroundManager.troopsParam table. A, S, D and
 * F each send 100 troops of a different type from one of the four start points of CitadelSystem's
 * manager along its city path.
 */
using SimplePath;
using UnityEngine;

public class CityTroopsPathTest : MonoBehaviour
{
    public WayPointGraph wayPointGraph;
    public Transform startPoint;
    public Transform endPoint;

    public ParadeGroundManager groundManager;
    public ParadeGroundSlot groundSlot;

    public TroopType troopType;
    public int infantryCount;
    public int rangedCount;
    public int cavarlyCount;
    public int artyCloseCount;
    public int artyFarCount;

    public Vector3 tmpStartPoint = new Vector3(-10, -10, 0);
    public Vector3 tmpEndPoint = new Vector3(31, 51, 0);

    public int troopCount = 5;
    public int troopTotalCount = 10;

    public void Update()
    {
        int i;

        if (Input.GetKeyDown(KeyCode.Q))
        {
            // A single group of 10 infantry starting at once; SendTroops fills in the ID.
            CityTroopsAnimManager.inst.SendTroops(wayPointGraph,
                startPoint.position, endPoint.position,
                new CityTroopsAnimControler.Parameter
                {
                    startTime = Time.time,
                    troopsCount = 10,
                    troopType = TroopType.class_infantry,
                });
        }

        if (Input.GetKeyDown(KeyCode.W))
        {
            // Start times step by 1.5 s, so the fifth group (i=4) leaves 6 s after the first; each
            // controller waits in FixedUpdate until its own start time.
            for (i = 0; i < 5; i++)
            {
                CityTroopsAnimManager.inst.SendTroops(wayPointGraph,
                    startPoint.position, endPoint.position,
                    new CityTroopsAnimControler.Parameter
                    {
                        startTime = Time.time + i * 1.5f,
                        troopsCount = 10,
                        troopType = TroopType.class_infantry,
                    });
            }
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            // Copies the inspector's type and counts onto the slot; troopType is read only here.
            groundSlot.unitType = troopType;
            groundSlot.totalCount = troopTotalCount;
            groundSlot.troopCount = troopCount;
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            // All five entries of the static table are overwritten before it is passed to
            // SetParadeGround, so the table keeps these counts after the call.
            ParadeGroundManager.troopsParam[TroopType.class_infantry] = infantryCount;
            ParadeGroundManager.troopsParam[TroopType.class_cavalry] = cavarlyCount;
            ParadeGroundManager.troopsParam[TroopType.class_ranged] = rangedCount;
            ParadeGroundManager.troopsParam[TroopType.class_artyclose] = artyCloseCount;
            ParadeGroundManager.troopsParam[TroopType.class_artyfar] = artyFarCount;
            groundManager.SetParadeGround(ParadeGroundManager.troopsParam);
        }

        if (Input.GetKeyDown(KeyCode.A))
        {
            // startTime is left at 0, so the march begins on the first fixed tick after the model
            // loads, since Time.time is never below 0. These keys use CitadelSystem's manager,
            // while Q and W use the static inst.
            CitadelSystem.inst.cityTroopAnimManager.SendTroops(CitadelSystem.inst.cityTroopAnimManager.cityPath,
                 CitadelSystem.inst.cityTroopAnimManager.startPoint1.position,
                 CitadelSystem.inst.cityTroopAnimManager.endPoint.position,
                 new CityTroopsAnimControler.Parameter
                 {
                     troopType = TroopType.class_infantry,
                     troopsCount = 100
                 });
        }

        if (Input.GetKeyDown(KeyCode.S))
        {
            // Same as A with start point 2 and ranged troops; D and F use points 3 and 4 with
            // cavalry and class_artyfar.
            CitadelSystem.inst.cityTroopAnimManager.SendTroops(CitadelSystem.inst.cityTroopAnimManager.cityPath,
                CitadelSystem.inst.cityTroopAnimManager.startPoint2.position,
                CitadelSystem.inst.cityTroopAnimManager.endPoint.position,
                new CityTroopsAnimControler.Parameter
                {
                    troopType = TroopType.class_ranged,
                    troopsCount = 100
                });
        }

        if (Input.GetKeyDown(KeyCode.D))
        {
            CitadelSystem.inst.cityTroopAnimManager.SendTroops(CitadelSystem.inst.cityTroopAnimManager.cityPath,
                CitadelSystem.inst.cityTroopAnimManager.startPoint3.position,
                CitadelSystem.inst.cityTroopAnimManager.endPoint.position,
                new CityTroopsAnimControler.Parameter
                {
                    troopType = TroopType.class_cavalry,
                    troopsCount = 100
                });
        }

        if (Input.GetKeyDown(KeyCode.F))
        {
            CitadelSystem.inst.cityTroopAnimManager.SendTroops(CitadelSystem.inst.cityTroopAnimManager.cityPath,
                CitadelSystem.inst.cityTroopAnimManager.startPoint4.position,
                CitadelSystem.inst.cityTroopAnimManager.endPoint.position,
                new CityTroopsAnimControler.Parameter
                {
                    troopType = TroopType.class_artyfar,
                    troopsCount = 100
                });
        }
    }
}
