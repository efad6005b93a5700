/*
 * Runs one tab in a row of catalog tabs. SetData stores its name, type and index and draws it as
 * selected or not. A click deselects every tab under the same parent, then selects this one and
 * reports its type and index. Tournament tabs also show point changes on a "Badge" child, and
 * ClearData stops that.
 */
using UnityEngine;

using System;

public class AnniversaryCatalog : MonoBehaviour
{
    public enum CatalogType
    { 
        IAP_PACKAGE,        
        TOURNAMENT,
        NEW_SKIN,
        COMMUNITY_EVENT,
        OTHER,
        TOURNAMENT2,
        KING_ARENA,
    }

    [SerializeField] private UILabel _labelSelected;
    [SerializeField] private UILabel _labelUnselected;
    [SerializeField] private GameObject _objSelected;
    [SerializeField] private GameObject _objUnselected;

    private string _catalogName;
    private CatalogType _catalogType;
    private int _catalogIndex;
    private bool _defaultSelected;
    private bool _showHot;

	/// <summary>
	/// Fires whenever this tab is selected, including when SetData selects it by default.
	/// </summary>
	public Action<CatalogType, int> OnCurrentCatalogClicked;	

    public CatalogType CurrentCatalogType
    {
        get { return _catalogType; }
    }

    public void SetData(string name, CatalogType type, int catalogIndex = -1, bool selected = false, bool showHot = false)
    {
        _catalogName = name;
        _catalogType = type;
        _catalogIndex = catalogIndex;
        _defaultSelected = selected;
        _showHot = showHot;
        // Removing before adding leaves a single subscription even when SetData runs more than
        // once.
        if (type == CatalogType.TOURNAMENT)
        {
            AnniversaryManager.Instance.OnPointChange -= OnTournamentPointChanged;
            AnniversaryManager.Instance.OnPointChange += OnTournamentPointChanged;
        }

        UpdateUI();
    }

    /// <summary>
    /// Call when the tab is discarded; otherwise the manager's event keeps calling
    /// OnTournamentPointChanged on it.
    /// </summary>
    public void ClearData()
    {
        AnniversaryManager.Instance.OnPointChange -= OnTournamentPointChanged;
    }

    public void OnCatalogClicked()
    {
        // The parent's children include this tab, so only the clicked tab stays selected.
        AnniversaryCatalog[] tmp_Catalogs = transform.parent.GetComponentsInChildren<AnniversaryCatalog>();

        if (null != tmp_Catalogs)
        {
            for (int i = 0; i < tmp_Catalogs.Length; i++)
            {
                tmp_Catalogs[i].ResetCatalog();
            }
        }
        
        SetCatalog();
    }

    public void ResetCatalog()
    {
        NGUITools.SetActive(_objSelected, false);
		NGUITools.SetActive(_objUnselected, true);
	}

    private void SetCatalog()
    {
        NGUITools.SetActive(_objSelected, true);
        NGUITools.SetActive(_objUnselected, false);

		if(OnCurrentCatalogClicked != null)
	        OnCurrentCatalogClicked(_catalogType, _catalogIndex);
    }

    private void UpdateUI()
    {
        string tmp_Label = _catalogName;
        _labelUnselected.text = tmp_Label;
        _labelSelected.text = tmp_Label;

        if (_defaultSelected)
        {
            SetCatalog();
        }
        else
        {
            ResetCatalog();
        }

        // The Hot marker is optional; a tab without a child named Hot skips it.
        Transform hot = this.transform.FindChild("Hot");
        if (hot)
        {
            NGUITools.SetActive(hot.gameObject, _showHot);
        }
    }

    private void OnTournamentPointChanged(int count)
    {
        if(this.gameObject)
        {
            Transform badge = this.transform.FindChild("Badge");
            if (badge)
            {
                UILabel label = badge.GetComponent<UILabel>();
                if (label)
                {
                    label.text = count.ToString();
                    // The badge shows only for a count above zero.
                    NGUITools.SetActive(label.gameObject, count > 0);
                }
            }
        }
    }
}
