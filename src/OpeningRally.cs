/*
 * Rally button: Start loads its texture. A click clears the slots, plays the attack sound, frees
 * the texture, removes the button and has the board play camera action 2, which leads to the
 * attack.
 */
using UnityEngine;

public class OpeningRally : MonoBehaviour
{
	public OpeningRallySlotContainer orsc;
	public UITexture tex;
	public void OnClick()
	{
		orsc.Clear();
		AudioManager.Instance.PlaySound("sfx_intro_attack", false);
		BuilderFactory.Instance.Release(tex);
		Destroy(gameObject);
		OpeningCinematicManager.Instance.board.PlayAction(2);
	}
	
	
	public void Start()
	{
			string path = "Texture/Daily_reward/tiles_monstercamp2";
			BuilderFactory.Instance.Build(tex, path);
	
	}
}
