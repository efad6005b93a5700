/*
 * On start, feeds an x/y Hashtable to an XYComponent through the JSON path of FeedData.
 */
using UnityEngine;
using System.Collections;

public class ComponentTest : MonoBehaviour {

	public XYComponent component;
	// Use this for initialization
	void Start () {
		Hashtable table = new Hashtable();
		table.Add("x", 5);
		table.Add("y", 10);

		component.FeedData<XYComponentData>(table);
	}



}
