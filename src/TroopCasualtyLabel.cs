/*
 * Fills a casualty summary: each name and casualty value is written into two label copies, and
 * yourAttack decides which of the two containers, yours or theirs, is visible.
 */
using UnityEngine;
using I2.Loc;

public class TroopCasualtyLabel: MonoBehaviour
{
	public UILabel attackersOne;
	public UILabel attackersTwo;
	
	public UILabel defendersOne;
	public UILabel defendersTwo;
	
	public UILabel casualtiesOne;
	public UILabel casualtiesTwo;

	public GameObject yourContainer;
	public GameObject theirContainer;

	public void SetData(	int attackCount, TroopInfo attacker, 
						    int defendCount, TroopInfo defender,
						    long casualties, bool yourAttack)
	{
		// Both labels get the same localized troop name, so whichever container is active shows
		// the right text.
		attackersTwo.text = attackersOne.text = ScriptLocalization.Get(attacker.m_Name,true);

		defendersTwo.text = defendersOne.text = ScriptLocalization.Get(defender.m_Name,true);
		
		casualtiesTwo.text = casualtiesOne.text = casualties.ToString();

	
		yourContainer.SetActive(yourAttack);
		theirContainer.SetActive(!yourAttack);
	}

}
