/*
 * Sits on the cutscene baseboard and holds its cinematic camera and battle length. PlayAction
 * starts the BeginMove coroutine on each child troop controller. Dispose releases their troops,
 * disables them and stops this component's coroutines.
 */
using UnityEngine;

/// <summary>
/// merlin tower attack show controller
/// </summary>
public class MerlinTowerAttackShowController : MonoBehaviour 
{
	public Camera cinematicCamera;
	/// <summary>
	/// Seconds the manager waits after the board loads before it ends the show.
	/// </summary>
	public float battletime = 10f;

	/// <summary>
	/// play attack action
	/// </summary>
	/// <param name="action">Action.</param>
	public void PlayAction(int action)
	{
		BeginAttack();
	}

	void BeginAttack()
	{
		var troopControllers = GetComponentsInChildren<MerlinTowerAttackTroopController>();
		foreach (var troopController in troopControllers)
		{
			troopController.StartCoroutine(troopController.BeginMove());
		}
	}

	public void Dispose()
	{
		var troopControllers = GetComponentsInChildren<MerlinTowerAttackTroopController>();
		foreach (var troopController in troopControllers)
		{
			troopController.ReleaseTroops();	
			troopController.enabled = false;
		}
		StopAllCoroutines();
	}
}
