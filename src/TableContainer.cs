/*
 * Re-lays out the table, then sets the background height to the table's height minus gap, for
 * example 300 - 5 = 295.
 */
using UnityEngine;

public class TableContainer : MonoBehaviour {

	public UITable table;
	public UIWidget backGroundWidget;
	public int gap = 5;
	public void ResetPosition()
	{
		table.Reposition ();
	
		backGroundWidget.height = (int)NGUIMath.CalculateRelativeWidgetBounds (table.transform).size.y - gap;

	}
}
