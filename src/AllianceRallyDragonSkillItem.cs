/*
 * Skill entry with a level label and icon; Clear does nothing.
 */
using UnityEngine;
using DB;

public class AllianceRallyDragonSkillItem : MonoBehaviour {
	public UILabel lev;
	public UITexture icon;

	public void Clear()
	{
	}
}
