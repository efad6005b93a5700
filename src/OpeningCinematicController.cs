/*
 * Runs the scene side of the opening cinematic. Start loads an intro prefab under the 2D UI
 * camera. The manager later calls PlayAction(1), and from then on the camera animation's events
 * drive the sequence: event 1 replaces the intro with a talk prefab, and event 2 starts the
 * attack, where child troops, the dragon and the king animate together. After battletime seconds a
 * result prefab appears, and after showresulttime more it is removed and the manager terminates.
 * Dispose stops troops, the dragon and coroutines so the board can be destroyed at any stage.
 */
using UnityEngine;
using System.Collections;
using UI;

public class OpeningCinematicController : MonoBehaviour
{
	const string introduce = "Prefab/OpeningCinematic/Introduce";
	GameObject go_introduce=null;
	const string talk1path = "Prefab/OpeningCinematic/OpeningTalk1";
    const string firename = "fx_city_fire";
	
	const string resultpath = "Prefab/OpeningCinematic/OpeningResult";
	public Camera cinematicCamera;
	public Animator ctrlAnimator;
    
    public float battletime=10f;
    public float showresulttime=3f;
		
	
	
    /// <summary>
    /// Animation event handler for the camera animator; intParameter selects the stage, and any
    /// value other than 1 or 2 is ignored.
    /// </summary>
    private void OnCameraActionFinished(AnimationEvent obj)
    {
		int actionindex=obj.intParameter;
		if(actionindex==1)
		{
			BeginTalk();
		}
		else if(actionindex==2)
		{		
			BeginAttack();
		}
    }

    /// <summary>
    /// Set by the manager when the city prefab loads; BeginAttack and Dispose use it.
    /// </summary>
    [HideInInspector]
    public OpeningDragonController odc;

	void     Start ()
	{
	    BeginIntroduce();
	}
	
	/// <summary>
	/// Activates the camera if needed and plays the state built from the number, so PlayAction(2)
	/// plays "Action2".
	/// </summary>
	public void PlayAction(int action)
	{
		if(!cinematicCamera.gameObject.activeSelf)
			cinematicCamera.gameObject.SetActive(true);
		
		ctrlAnimator.Play("Action"+action);
	}
	
	void StopIntroduce()
	{
		Destroy(go_introduce);
	}
	void BeginIntroduce()
	{
		AssetManager.Instance.LoadAsync(introduce,
		(obj,ret)=>{
			if(ret)
			{
				go_introduce = Utils.DuplicateGOB(obj as GameObject,UIManager.inst.ui2DCamera.transform);
				// First under the camera, where a skip takes it away (OpeningSkip).
				go_introduce.transform.SetAsFirstSibling();
				AssetManager.Instance.UnLoadAsset(introduce);
			}
		});
	}
    void BeginTalk()
    {
	
		AssetManager.Instance.LoadAsync(talk1path,
			(obj,ret)=>{

				GameObject go_talk = Utils.DuplicateGOB(obj as GameObject,UIManager.inst.ui2DCamera.transform);
				AssetManager.Instance.UnLoadAsset(talk1path);
			});
		Destroy(go_introduce);
        
    }
    void BeginFire()
    {
        GameObject go_fx = Utils.FindChild(gameObject, firename);
        if (null!=go_fx)
        {
            go_fx.SetActive(true);
        }
    }
    /// <summary>
    /// Starts each OpeningTroopController's move as a coroutine on that troop, moves the dragon,
    /// plays the king's Attack state, then schedules the result screen.
    /// </summary>
    void BeginAttack()
    {
        var troops = gameObject.GetComponentsInChildren<OpeningTroopController>();
        foreach (var troop in troops)
            troop.StartCoroutine(troop.BeginMove());

        odc.BeginMove();

        transform.FindChild("king").GetComponent<Animator>().Play("Attack");

        StartCoroutine(ShowResult());
    }

    /// <summary>
    /// Waits battletime seconds, then hides the cinematic camera and places the result prefab under
    /// the 2D UI camera; ShowFinish receives that instance.
    /// </summary>
    IEnumerator ShowResult()
    {
        yield return new WaitForSeconds(battletime);
		AssetManager.Instance.LoadAsync(resultpath,
			(obj,ret)=>{
				cinematicCamera.gameObject.SetActive(false);
				GameObject go = Utils.DuplicateGOB(obj as GameObject,UIManager.inst.ui2DCamera.transform);
				AssetManager.Instance.UnLoadAsset(resultpath);
				StartCoroutine(ShowFinish(go));
			});
        
    }

    /// <summary>
    /// Reparenting before Destroy takes the result off the UI camera at once, since Destroy is
    /// deferred to the end of the frame; Terminate then destroys this board.
    /// </summary>
    IEnumerator ShowFinish(GameObject go)
    {
        yield return new WaitForSeconds(showresulttime);
		
		go.transform.parent=null;
        Destroy(go);
        OpeningCinematicManager.Instance.Terminate();
    }
	
	/// <summary>
	/// Called by the manager's Terminate before the board is destroyed; stopping coroutines keeps a
	/// pending ShowResult or ShowFinish from running afterwards.
	/// </summary>
	public void Dispose()
	{
        var troops = gameObject.GetComponentsInChildren<OpeningTroopController>();
        foreach (var troop in troops)
		{
			troop.ReleaseTroops();
			troop.enabled = false;
		}

        if (odc != null)
        {
            odc.ReleaseTroops();
            odc.enabled = false;
        }
        StopAllCoroutines();
	}
}
