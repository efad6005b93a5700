/*
 * Holds nine inspector-set integers, defaulting to 0 through 8, one per card slot.
 */
using UnityEngine;

public class CasinoRewardItemIndex : MonoBehaviour
{
	public int clickIndex0;
	public int clickIndex1 = 1;
	public int clickIndex2 = 2;
	public int clickIndex3 = 3;
	public int clickIndex4 = 4;
	public int clickIndex5 = 5;
	public int clickIndex6 = 6;
	public int clickIndex7 = 7;
	public int clickIndex8 = 8;
}
