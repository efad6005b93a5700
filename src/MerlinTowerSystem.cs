/*
 * Scene root of the tower mode, holding the floor and kingdom HUDs. Setup hides both HUDs and then
 * shows one, depending on whether the player is in the tower. EnterTower and EnterKingdom swap
 * which HUD is visible and switch the public HUD to the matching location part. Shutdown hides
 * both.
 */
using UnityEngine;

public class MerlinTowerSystem : MonoBehaviour
{
	[SerializeField]
	MerlinFloorHud _merlinFloorHud;
    [SerializeField]
	MerlinKingdomHud _merlinKingdomHud;

	public void Setup()
	{
		_merlinFloorHud.gameObject.SetActive(false);
        _merlinKingdomHud.gameObject.SetActive(false);
		if(MerlinTowerPayload.Instance.UserData.IsInTower)
		{
			EnterTower();
		}
		else
		{
			EnterKingdom();
		}
	}

	public void Shutdown()
	{
		_merlinFloorHud.Hide(null);
        _merlinKingdomHud.Hide(null);
	}

	public void EnterTower()
	{
		_merlinFloorHud.Show(null);
        _merlinKingdomHud.Hide(null);

		UI.UIManager.inst.publicHUD.SwitchToPart(GAME_LOCATION.MERLIN_TOWER_FLOOR);
	}

    public void EnterKingdom()
	{
		_merlinFloorHud.Hide(null);
		_merlinKingdomHud.Show(null);

		UI.UIManager.inst.publicHUD.SwitchToPart(GAME_LOCATION.MERLIN_TOWER_KINGDOM);
	}
}
