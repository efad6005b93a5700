/*
 * One row in the fragment list: it shows a hero's fragment icon, forwards clicks with its hero
 * info through OnFragmentPressed, and turns on its highlight when RefreshUI is given that same
 * info object.
 */
using System;
using UnityEngine;

public class HeroInventoryFragmentSlot : MonoBehaviour
{
	[SerializeField] private ParliamentHeroItem _parliamentHeroItem;
	[SerializeField] private GameObject _highlightNode;
	
    public Action<ParliamentHeroInfo> OnFragmentPressed;

    private ParliamentHeroInfo _parliamentHeroInfo;
	
    public void SetData(ParliamentHeroInfo parliamentHeroInfo)
    {
        _parliamentHeroInfo = parliamentHeroInfo;
        UpdateUI();
		RefreshUI(null);
    }
	
	public void OnFragmentClicked()
	{
		if (_parliamentHeroInfo == null)
		{
			return;
		}
		
		if (OnFragmentPressed != null)
		{
			OnFragmentPressed(_parliamentHeroInfo);
		}
	}
	
    /// <summary>
    /// A null argument clears the highlight; the comparison is by reference.
    /// </summary>
    public void RefreshUI(ParliamentHeroInfo parliamentHeroInfo)
    {
		NGUITools.SetActive(_highlightNode, parliamentHeroInfo != null && _parliamentHeroInfo == parliamentHeroInfo);
    }
	
    private void UpdateUI()
    {
        if (_parliamentHeroInfo == null)
        {
            return;
        }
		
		_parliamentHeroItem.SetFragmentData(_parliamentHeroInfo, false);
    }
}
