/*
 * Each Add call spawns a copy of the spirit prefab under this object. The copy is centered at
 * local zero with unit scale, and the given text is written into its SpiritDecrease label.
 */
using UnityEngine;

public class SpiritDecreaseController : MonoBehaviour 
{
	[SerializeField] private GameObject m_SpiritPrefab;
	public void Add(string spirit)
	{
		GameObject spiritObj = Utils.DuplicateGOB(m_SpiritPrefab, transform);
		spiritObj.SetActive(true);
		spiritObj.transform.localPosition = Vector3.zero;
		spiritObj.transform.localScale = Vector3.one;
		SpiritDecrease spiritComp = spiritObj.GetComponent<SpiritDecrease>();
		spiritComp.spirit = spirit;
	}
}
