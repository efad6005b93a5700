/*
 * Lists the artifacts the player's city owns for one slot position, lets the user pick one and
 * equip, swap or unequip it through server requests, and shows the picked one's details. OnOpen
 * stores the Parameter; OnShow then subscribes to the per-second tick, takes the slot's current
 * artifact as the first selection and builds both the list and the detail panel. _currentSelect is
 * the shared state: clicks change it, and the visible buttons and timers come from comparing it
 * with ArtifactOnSlot. A successful request rebuilds everything through UpdateUI, and container
 * layout waits for the end of the frame in coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class PlayerArtifactDialog : Dialog
{
	/// <summary>
	/// Passed in when the dialog opens. ArtifactSlotIndex picks the slot being managed and filters
	/// the list to artifacts whose configured position equals it.
	/// </summary>
	public class Parameter : Dialog.DialogParameter
	{
		public int ArtifactSlotIndex;
	}

	[SerializeField]
	private ArtifactItem _artifactItemTemplate;

	[SerializeField]
	private UIGrid _artifactItemContainer;

	[SerializeField]
	private UIScrollView _allArtifactItemScrollView;

	[SerializeField]
	private UIButton _buttonUse;

	[SerializeField]
	private UIButton _buttonReplace;

	[SerializeField]
	private UIButton _buttonRemove;

	[SerializeField]
	private GameObject _rootTagNoArtifact;

	[SerializeField]
	private ArtifactItem _currentSelectArtifactItem;

	[SerializeField]
	private GameObject _rootTagNoSelectedArtifact;

	[SerializeField]
	private GameObject _rootLeftProtectedTime;

	[SerializeField]
	private UILabel _labelLeftProtectTime;

	[SerializeField]
	private GameObject _rootArtifactEffect;

	[SerializeField]
	private UILabel _labelArtifactEffect;

	[SerializeField]
	private HeroItemBenefitRenderer _benefitRendererTemplate;

	[SerializeField]
	private UITable _benefitContainer;

	[SerializeField]
	private UIScrollView _currentArtifactScrollView;

	[SerializeField]
	private GameObject _rootArtifactDetail;

	[SerializeField]
	private UILabel _labelLeftCdTime;

	/// <summary>
	/// Clones currently in the list grid. They are destroyed and cleared before every rebuild.
	/// </summary>
	private List<ArtifactItem> _allArtifactItem = new List<ArtifactItem>();

	/// <summary>
	/// Benefit rows built for the selected artifact. Like the list items, they are torn down on
	/// every rebuild.
	/// </summary>
	private List<HeroItemBenefitRenderer> _allBenefitRenderer = new List<HeroItemBenefitRenderer>();

	/// <summary>
	/// Artifact the user has picked, or null. It can differ from the artifact on the slot, and that
	/// difference decides which action button shows.
	/// </summary>
	private DB.ArtifactData _currentSelect;

	/// <summary>
	/// Set only when the protection row is shown, so SecondTick updates its label only while the
	/// row is visible.
	/// </summary>
	protected bool _needUpdateLeftProtectTime;

	protected bool _needUpdateLeftCooldownTime;

	private Parameter _parameter;

	/// <summary>
	/// Read again from hero data on every access, so after a server response it reflects the new
	/// equip state.
	/// </summary>
	protected DB.ArtifactData ArtifactOnSlot
	{
		get
		{
			return PlayerData.inst.heroData.GetArtifactBySlotIndex(_parameter.ArtifactSlotIndex);
		}
	}

	protected bool HaveArtifactOnSlot
	{
		get
		{
			return ArtifactOnSlot != null;
		}
	}

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		// Stored here because ArtifactOnSlot and the list filter read ArtifactSlotIndex from it.
		// The as-cast gives null for any other parameter type.
		_parameter = orgParam as Parameter;
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		// Added on every show and removed in OnHide, so one SecondTick handler is active per
		// visible period.
		Oscillator.Instance.secondEvent += SecondTick;
		// The templates stay hidden. Only their clones are activated and placed into the
		// containers.
		_artifactItemTemplate.gameObject.SetActive(false);
		_benefitRendererTemplate.gameObject.SetActive(false);
		// The first selection is whatever is already equipped, so an occupied slot opens with
		// Remove shown.
		_currentSelect = ArtifactOnSlot;
		UpdateUI();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		// Instance is touched only when IsAvailable reports it.
		if (Oscillator.IsAvailable)
		{
			Oscillator.Instance.secondEvent -= SecondTick;
		}
	}

	protected void UpdateUI()
	{
		UpdateArtifactList();
		UpdateCurrentSelectArtifact();
	}

	protected void UpdateArtifactList()
	{
		DestoryAllArtifactItem();
		DB.CityData playerCityData = PlayerData.inst.playerCityData;
		if (playerCityData == null)
		{
			return;
		}
		// An owned artifact id is listed only if it has a runtime record for this world and a
		// config entry at the dialog's slot position. Ids failing either check are skipped.
		foreach (int artifactId in playerCityData.Artifacts)
		{
			DB.ArtifactData data = DB.DBManager.inst.DB_Artifact.Get(PlayerData.inst.userData.world_id, artifactId);
			if (data != null)
			{
				ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(artifactId);
				if (artifactInfo != null && artifactInfo.position == _parameter.ArtifactSlotIndex)
				{
					ArtifactItem artifactItem = CreateArtifactItem();
					artifactItem.SetArtifactData(data);
					// Only the item equal to the current selection starts highlighted.
					artifactItem.SetHighlight(_currentSelect == data);
					artifactItem.OnClicked += OnArtifactClicked;
				}
			}
		}
		// Deferred because Unity destroys objects at the end of the frame. Waiting lets the grid
		// lay out without the items just destroyed and with the new clones in place.
		StartCoroutine(RepositionArtifactItemContainerCoroutine());
		// The empty tag reads the total count of owned artifact ids.
		_rootTagNoArtifact.SetActive(playerCityData.Artifacts.Count <= 0);
	}

	protected void SecondTick(int delta)
	{
		UpdateLeftProtectTime(delta);
		UpdateLeftCooldownTime(delta);
	}

	protected void UpdateLeftCooldownTime(int delta)
	{
		// When the cooldown stops being positive, the whole detail panel is rebuilt. That rebuild
		// decides again whether the row stays armed.
		if (_needUpdateLeftCooldownTime && _currentSelect != null)
		{
			long cooldownLeftTime = _currentSelect.CooldownLeftTime;
			if (cooldownLeftTime > 0)
			{
				_labelLeftCdTime.text = Utils.XLAT("id_cooldown") + Utils.FormatTime(cooldownLeftTime);
			}
			else
			{
				UpdateCurrentSelectArtifact();
			}
		}
	}

	protected void UpdateLeftProtectTime(int delta)
	{
		if (_needUpdateLeftProtectTime && _currentSelect != null)
		{
			long protectedLeftTime = _currentSelect.ProtectedLeftTime;
			if (protectedLeftTime > 0)
			{
				_labelLeftProtectTime.text = Utils.FormatTime(protectedLeftTime);
			}
			else
			{
				UpdateCurrentSelectArtifact();
			}
		}
	}

	/// <summary>
	/// Both timer flags are cleared first and set again only for rows that end up visible. Use
	/// shows for an empty slot with a selection, Replace for an occupied slot with a different
	/// selection, and Remove when the selection is the slot's artifact. With nothing selected, no
	/// button shows.
	/// </summary>
	protected void UpdateCurrentSelectArtifact()
	{
		_needUpdateLeftProtectTime = false;
		_needUpdateLeftCooldownTime = false;
		DB.ArtifactData artifactData = ArtifactOnSlot;
		_buttonUse.gameObject.SetActive(false);
		_buttonReplace.gameObject.SetActive(false);
		_buttonRemove.gameObject.SetActive(false);
		if (artifactData == null && _currentSelect != null)
		{
			_buttonUse.gameObject.SetActive(true);
		}
		if (artifactData != null && _currentSelect != null && _currentSelect != artifactData)
		{
			_buttonReplace.gameObject.SetActive(true);
		}
		if (artifactData != null && _currentSelect == artifactData)
		{
			_buttonRemove.gameObject.SetActive(true);
		}
		_rootTagNoSelectedArtifact.SetActive(_currentSelect == null);
		if (_currentSelect == null)
		{
			_rootArtifactDetail.SetActive(false);
		}
		else
		{
			ArtifactInfo artifactInfo = ConfigManager.inst.DB_Artifact.Get(_currentSelect.ArtifactId);
			if (artifactInfo != null)
			{
				_rootArtifactDetail.SetActive(true);
				_currentSelectArtifactItem.SetArtifactData(_currentSelect);
				_currentSelectArtifactItem.SetHighlight(true);
				long protectedLeftTime = _currentSelect.ProtectedLeftTime;
				// A negative time hides the row, while zero or more shows it and arms the tick.
				// Example: at 0 the row shows, then the next tick finds no positive time and
				// rebuilds the panel.
				if (protectedLeftTime < 0)
				{
					_rootLeftProtectedTime.SetActive(false);
				}
				else
				{
					_needUpdateLeftProtectTime = true;
					_rootLeftProtectedTime.SetActive(true);
					_labelLeftProtectTime.text = Utils.FormatTime(protectedLeftTime);
				}
				// The effect row is hidden when the config description is empty.
				if (string.IsNullOrEmpty(artifactInfo.description))
				{
					_rootArtifactEffect.gameObject.SetActive(false);
				}
				else
				{
					_rootArtifactEffect.gameObject.SetActive(true);
					_labelArtifactEffect.text = artifactInfo.Description;
				}
				long cooldownLeftTime = _currentSelect.CooldownLeftTime;
				if (cooldownLeftTime < 0)
				{
					_labelLeftCdTime.gameObject.SetActive(false);
				}
				else
				{
					_needUpdateLeftCooldownTime = true;
					_labelLeftCdTime.gameObject.SetActive(true);
					_labelLeftCdTime.text = Utils.XLAT("id_cooldown") + Utils.FormatTime(cooldownLeftTime);
				}
				UpdateBenefitList(artifactInfo);
			}
		}
		// Runs even with no selection, so the benefit table and its scroll view are still reset.
		StartCoroutine(RepositionBenefitContainerCoroutine());
	}

	protected void UpdateBenefitList(ArtifactInfo artifactInfo)
	{
		DestoryAllBenefitRenderer();
		if (artifactInfo != null)
		{
			// Each benefit pair is turned into one row. Its name, formatted value and icon come
			// from the property definition indexed by internalID.
			List<Benefits.BenefitValuePair> benefitsPairs = artifactInfo.benefits.GetBenefitsPairs();
			for (int i = 0; i < benefitsPairs.Count; i++)
			{
				Benefits.BenefitValuePair benefitValuePair = benefitsPairs[i];
				PropertyDefinition propertyDefinition = ConfigManager.inst.DB_Properties[benefitValuePair.internalID];
				string name = propertyDefinition.Name;
				string valueText = propertyDefinition.ConvertToDisplayString(benefitValuePair.value);
				HeroItemBenefitRenderer heroItemBenefitRenderer = CreateBenefitRenderer();
				heroItemBenefitRenderer.SetData(name, valueText, propertyDefinition.ImagePath);
			}
		}
	}

	protected void DestoryAllArtifactItem()
	{
		foreach (ArtifactItem item in _allArtifactItem)
		{
			Object.Destroy(item.gameObject);
		}
		_allArtifactItem.Clear();
	}

	protected ArtifactItem CreateArtifactItem()
	{
		GameObject itemObject = Object.Instantiate(_artifactItemTemplate.gameObject);
		itemObject.SetActive(true);
		ArtifactItem artifactItem = itemObject.GetComponent<ArtifactItem>();
		artifactItem.transform.SetParent(_artifactItemContainer.transform);
		artifactItem.transform.localScale = Vector3.one;
		artifactItem.transform.localPosition = Vector3.zero;
		_allArtifactItem.Add(artifactItem);
		return artifactItem;
	}

	/// <summary>
	/// Returns the first list item whose ArtifactId matches, or null. It is used only to move the
	/// highlight.
	/// </summary>
	protected ArtifactItem GetArtifactItemById(long artifactId)
	{
		return _allArtifactItem.Find((ArtifactItem p) => p.ArtifactData != null && p.ArtifactData.ArtifactId == artifactId);
	}

	/// <summary>
	/// Moves the highlight from the old item to the new one without rebuilding the list, then
	/// refreshes the detail panel and buttons.
	/// </summary>
	protected void OnArtifactClicked(DB.ArtifactData artifactData)
	{
		if (_currentSelect != null)
		{
			ArtifactItem previousItem = GetArtifactItemById(_currentSelect.ArtifactId);
			// Unity's bool conversion is false for a missing or destroyed item, so only a live
			// item is changed.
			if ((bool)previousItem)
			{
				previousItem.SetHighlight(false);
			}
		}
		_currentSelect = artifactData;
		if (_currentSelect != null)
		{
			ArtifactItem selectedItem = GetArtifactItemById(_currentSelect.ArtifactId);
			if ((bool)selectedItem)
			{
				selectedItem.SetHighlight(true);
			}
		}
		UpdateCurrentSelectArtifact();
	}

	protected HeroItemBenefitRenderer CreateBenefitRenderer()
	{
		GameObject rendererObject = Object.Instantiate(_benefitRendererTemplate.gameObject);
		HeroItemBenefitRenderer benefitRenderer = rendererObject.GetComponent<HeroItemBenefitRenderer>();
		benefitRenderer.transform.SetParent(_benefitContainer.transform);
		benefitRenderer.transform.localScale = Vector3.one;
		rendererObject.SetActive(true);
		_allBenefitRenderer.Add(benefitRenderer);
		return benefitRenderer;
	}

	protected void DestoryAllBenefitRenderer()
	{
		foreach (HeroItemBenefitRenderer item in _allBenefitRenderer)
		{
			Object.Destroy(item.gameObject);
		}
		_allBenefitRenderer.Clear();
	}

	/// <summary>
	/// Loads artifact data for the user's world first. On success it opens the artifact dialog with
	/// the response passed as an ArrayList; on failure nothing opens.
	/// </summary>
	public void OnButtonGotoArtifactRankClicked()
	{
		Hashtable postData = new Hashtable();
		postData.Add("world_id", PlayerData.inst.userData.world_id);
		RequestManager.inst.SendRequest("Artifact:loadArtifact", postData, delegate(bool ret, object data)
		{
			if (ret)
			{
				UIManager.inst.OpenDlg("Artifact/ArtifactDlg", new ArtifactDlg.Parameter
				{
					artifactData = data as System.Collections.ArrayList
				}, true, true, true);
			}
		});
	}

	/// <summary>
	/// Asks the server to equip the selection into the empty slot. The world id here comes from the
	/// city location's K.
	/// </summary>
	public void OnButtonUseClicked()
	{
		if (_currentSelect != null)
		{
			Hashtable postData = new Hashtable
			{
				{
					"world_id",
					PlayerData.inst.CityData.Location.K
				},
				{
					"artifact_id",
					_currentSelect.ArtifactId
				},
				{
					"uid",
					PlayerData.inst.cityId
				}
			};
			RequestManager.inst.SendRequest("Artifact:equip", postData, OnRequestEquipArtifactCallback);
		}
	}

	/// <summary>
	/// Replacing needs both an occupied slot and a selection. The old and new ids are sent together
	/// in one request.
	/// </summary>
	public void OnButtonReplaceClicked()
	{
		if (_currentSelect != null)
		{
			DB.ArtifactData artifactOnSlot = ArtifactOnSlot;
			if (artifactOnSlot != null)
			{
				Hashtable postData = new Hashtable
				{
					{
						"world_id",
						PlayerData.inst.CityData.Location.K
					},
					{
						"old_artifact_id",
						artifactOnSlot.ArtifactId
					},
					{
						"new_artifact_id",
						_currentSelect.ArtifactId
					},
					{
						"uid",
						PlayerData.inst.cityId
					}
				};
				RequestManager.inst.SendRequest("Artifact:replaceArtifact", postData, OnRequestEquipArtifactCallback);
			}
		}
	}

	/// <summary>
	/// Shared by equip and replace. On success UpdateUI re-reads ArtifactOnSlot and shows a toast
	/// for 3 seconds; on failure the dialog stays as it was.
	/// </summary>
	public void OnRequestEquipArtifactCallback(bool result, object data)
	{
		if (result)
		{
			UpdateUI();
			UIManager.inst.toast.Show(ScriptLocalization.Get("toast_artifact_equip_success"), null, 3f);
		}
	}

	/// <summary>
	/// Sends the selected artifact's id. The Remove button shows only when the selection is the
	/// artifact on the slot.
	/// </summary>
	public void OnButtonRemoveClicked()
	{
		Hashtable postData = new Hashtable
		{
			{
				"world_id",
				PlayerData.inst.CityData.Location.K
			},
			{
				"artifact_id",
				_currentSelect.ArtifactId
			},
			{
				"uid",
				PlayerData.inst.cityId
			}
		};
		RequestManager.inst.SendRequest("Artifact:unequip", postData, OnRequestUnEquipArtifactCallback);
	}

	public void OnRequestUnEquipArtifactCallback(bool result, object data)
	{
		if (result)
		{
			UpdateUI();
			UIManager.inst.toast.Show(ScriptLocalization.Get("toast_artifact_remove_success"), null, 3f);
		}
	}

	/// <summary>
	/// Waits for the end of the frame so the rows created and destroyed this frame are settled
	/// before the table repositions and the scroll view resets.
	/// </summary>
	private IEnumerator RepositionBenefitContainerCoroutine()
	{
		yield return new WaitForEndOfFrame();
		_benefitContainer.repositionNow = true;
		_benefitContainer.Reposition();
		_currentArtifactScrollView.ResetPosition();
	}

	private IEnumerator RepositionArtifactItemContainerCoroutine()
	{
		yield return new WaitForEndOfFrame();
		_artifactItemContainer.repositionNow = true;
		_artifactItemContainer.Reposition();
		_allArtifactItemScrollView.ResetPosition();
	}
}
