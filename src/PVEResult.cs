/*
 * Inspector references for a PVE battle result screen: title, XP, survivor and kill labels, a
 * label and slider per lost troop category, and parallel arrays of reward sprites and labels.
 */
using UnityEngine;

public class PVEResult : MonoBehaviour {

	public UILabel      titleLabel;
	public UILabel      xpEarned;
	public UILabel      troopsSurvived;
	public UILabel      enemyKilled;

	public UILabel      lostInfantryLabel;
	public UISlider     lostInfantrySlider;
	public UILabel      lostCavalryLabel;
	public UISlider     lostCavalrySlider;
	public UILabel      lostRangedLabel;
	public UISlider     lostRangedSlider;
	public UILabel      lostArtilleryCloseLabel;
	public UISlider     lostArtilleryCloseSlider;
	public UILabel      lostArtilleryDistanceLabel;
	public UISlider     lostArtilleryDistanceSlider;

	public UISprite[]   rewardObject;
	public UILabel[]    rewardLabel;

	public enum TroopType
	{
		infantry    = 0,
		ranged      = 1,
		cavalry     = 2,
		mage        = 3,
		siege       = 4,

		/// <summary>
		/// Not a troop type but the number of types above it, 5.
		/// </summary>
		count       = 5,
	}
}
