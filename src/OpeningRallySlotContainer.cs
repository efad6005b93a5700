/*
 * Builds six rally slots under the table on Start and turns any slot's open event into a table
 * reposition. Clear empties each slot and moves it back under this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpeningRallySlotContainer : MonoBehaviour
{
	public OpeningRallySlotItem itemPrefab;
	public UIScrollView scroll;
	public UITable tabel;
	
	void Start ()
	{	
		for (int i = 0; i < 6; ++i) {
			OpeningRallySlotItem rallySlotItem = GetItem ();

			items.Add (rallySlotItem);
			
			// Must be set before SetData, which copies the delegate to the joined item at that
			// moment.
			rallySlotItem.OnOpenCallBackDelegate = OnOpenHandler;

			rallySlotItem.SetData(i);
			
		}
		
		tabel.Reposition ();

        // The scroll reset waits a short moment after the table reposition.
        Utils.ExecuteInSecs(0.01f, () =>
        {
            scroll.ResetPosition();
	    });
	}
	
	void OnOpenHandler ()
	{
		tabel.repositionNow = true;
		tabel.Reposition ();
	}
	
	List<OpeningRallySlotItem> items = new List<OpeningRallySlotItem> ();
	
	OpeningRallySlotItem GetItem ()
	{
		GameObject go = Utils.DuplicateGOB (itemPrefab.gameObject, tabel.transform);
		OpeningRallySlotItem rallySlotItem = go.GetComponent<OpeningRallySlotItem> ();
		NGUITools.SetActive (go, true);
		
		return rallySlotItem;
	}

	public void Clear()
	{
		for(int i=0; i<items.Count; i++)
		{
			items[i].Clear();
			NGUITools.SetActive(items[i].gameObject, false);
			items[i].transform.parent = this.transform;
			Destroy(items[i]);
		}
		items.Clear();
	}

}
