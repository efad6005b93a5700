/*
 * Builds a horizontal row of NGUI toggles from a prefab and keeps one of them selected. Update
 * also runs in the editor and calls ReCreate whenever the count, either color or the prefab
 * differs from what was last applied. ReCreate pools the old items and makes count new ones that
 * share this bar's onChange list and radio group. It then calls ResetSelected to recolor the
 * labels and set the chosen toggle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(UIGrid))]
[ExecuteInEditMode]
public class ButtonBar : MonoBehaviour {
	/// <summary>
	/// Shared counter that gives each bar without a preset group a new group number, starting at
	/// 100.
	/// </summary>
	[System.NonSerialized]
	static public int groupSeed = 100;
#region public

	public UIToggle toggleItemPrefab;
	public int count = 2;
	[System.NonSerialized]
	public int group = -1;
	public Color normalColor = Color.gray;
	public Color selectedColor = Color.red;
	private Color	_currentNomalColor 		= Color.gray;
	private Color	_currentSelectedColor 	= Color.red;
	public List<EventDelegate> onChange = new List<EventDelegate> ();
#endregion
	private List<Transform> _children;
	private int _selectedIndex;
	private UIGrid grid;
	private int _currentCount;
	private UIToggle _currentPrefab;
	private Stack<GameObject> pools = new Stack<GameObject>();
	#region monobehaviour
	private void Start()
	{
		// A group of -1 means none was assigned, so a fresh number is taken from groupSeed and
		// each bar's toggles form their own radio group.
		if( group == -1 )
		{
			group = groupSeed;
			++groupSeed;
		}

		grid = gameObject.GetComponent<UIGrid> ();
		grid.arrangement = UIGrid.Arrangement.Horizontal;
		grid.hideInactive = true;
		_children = new List<Transform>();
	}

	private void ReCreate()
	{
		if( toggleItemPrefab == null )
		{
			return;
		}
		Clear ();
		_currentPrefab = toggleItemPrefab;

		for (int  i = 0; i < count; i++) 
		{
			var newGo = GetItem();
			var toggle = newGo.GetComponent<UIToggle>();

			toggle.onChange = onChange;
			toggle.group = group;

		}

		_children = grid.GetChildList ();
		_currentCount = count;
		grid.repositionNow = true;
		grid.Reposition ();

		// The kept _selectedIndex may exceed the new count if count shrank, so it is clamped to the
		// list.
		if( _selectedIndex >= _children.Count )
		{
			_selectedIndex = Mathf.Max( 0, _children.Count - 1 );
		}
		ResetSelected ();
	}

	private GameObject GetItem()
	{
		GameObject go = null;

		// Pooled items are reused first. Entries destroyed while pooled compare equal to null and
		// are discarded, and a new child is made only when the pool runs dry.
		if( pools.Count > 0 ){
			while( pools.Count > 0 ){
				go = pools.Pop();
				
				if( go != null ){
					NGUITools.SetActive( go, true );
					return go;
				}
			}
			
			go = NGUITools.AddChild( gameObject , toggleItemPrefab.gameObject );
			
		}else{
			go = NGUITools.AddChild( gameObject, toggleItemPrefab.gameObject );
		}
	
		return go;
	}

	public void SetButtonLabelColor( int index, Color color )
	{
		if( index < _children.Count )
		{
			var toggle = _children[index].gameObject;
			UILabel label = toggle.GetComponentInChildren<UILabel> ();

			if( label != null )
			{
				label.color = color;
			}
		}
	}


	public int SelectedIndex
	{
		get
		{
			return _selectedIndex;
		}

		set
		{
			// Values not below the child count are ignored, but ResetSelected still runs, so
			// assigning any value reapplies the selection and label colors.
			if (_selectedIndex != value && value < _children.Count) 
			{
				_selectedIndex = value;
			}

			ResetSelected ();
		}
	}

	private UIToggle GetToggle( Transform trans )
	{
		var go = trans.gameObject;
		    var toggle = go.GetComponent<UIToggle> ();
		return toggle;
	}
	private void ResetSelected()
	{
		for (int i = 0; i < _children.Count; i++) 
		{
			var toggle = GetToggle( _children[i]);
			toggle.Set( false );
			SetButtonLabelColor( i, normalColor );
		}
		// Selection is applied only when at least one child exists.
		if( _children.Count > 0 )
		{
			var selectToggle = GetToggle(_children[ _selectedIndex ]);

			SetButtonLabelColor (_selectedIndex, selectedColor);
			selectToggle.Set (true);
		}

		// Recording the applied colors lets Update see that they match and stop rebuilding.
		_currentNomalColor = normalColor;		
		_currentSelectedColor = selectedColor;
	}

	private void Clear()
	{
		for( int i =0; i < _children.Count; ++i )
		{
			var toggle = GetToggle(_children[i]);

			// Only active items are pooled; inactive ones are dropped from _children but stay in
			// the hierarchy.
			if( NGUITools.GetActive( toggle ) )
			{
				NGUITools.SetActive( toggle.gameObject, false );
				pools.Push( toggle.gameObject );
			}
		}

		_children.Clear ();
	}

	/// <summary>
	/// Clears the handler list shared with the toggles and drops the prefab, after which Update
	/// returns early and no rebuild happens.
	/// </summary>
	public void Dispose(){
		onChange.Clear();
		_children.Clear();
		pools.Clear();
		toggleItemPrefab = null;
		_currentPrefab = null;
	}

	private void Update()
	{
		if( toggleItemPrefab == null )
		{
			return;
		}

		if (count !=  _currentCount || _currentNomalColor != normalColor || _currentSelectedColor != selectedColor || _currentPrefab != toggleItemPrefab  ) 
		{

			ReCreate();

		}
	}
	#endregion
}
