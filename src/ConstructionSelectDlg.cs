using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// Picks which building to put on an empty plot: a scrolling row of candidates, a preview on the
/// plot, and a build button.
/// </summary>
public class ConstructionSelectDlg : Dialog
{
	public class Parameter : DialogParameter
	{
		public int zone;

		public GameObject targetPlot;

		public string buildingType;
	}

	private const string RENDER_PATH = "Prefab/UI/Dialogs/Construction/BuildingRender";

	public UIWidget mBuildingIcon;

	public GameObject buildingRenderParent;

	public UILabel mBuildLabel;

	public UIScrollView bottomScrollView;

	public UICenterOnChild uiCenterOnChild;

	public UIGrid grid;

	[Tooltip("The build zoom distance")]
	public float zoomFocusDis = 650f;

	public UITexture buildingImage;

	public UILabel buildingName;

	public UILabel buidingDescription;

	public UILabel limitLable;

	public UILabel limitLableName;

	public UIWidget dynaBG;

	private List<ConstructionBuildingRender> renders = new List<ConstructionBuildingRender>();

	private ConstructionBuildingRender currentRender;

	private int zone;

	private GameObject targetPlot;

	private bool isScrollMoving;

	private string buildingType = string.Empty;

	public override void OnCreate(UIControler.UIParameter orgParam)
	{
		base.OnCreate(orgParam);
	}

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		Parameter parameter = orgParam as Parameter;
		zone = parameter.zone;
		targetPlot = parameter.targetPlot;
		buildingType = parameter.buildingType;
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		InitUI();
		PositionScrollView();
		// These handlers are added in OnShow and removed in OnHide; both must stay paired or every
		// reshow adds another copy.
		bottomScrollView.onDragStarted = (UIScrollView.OnDragNotification)Delegate.Combine(bottomScrollView.onDragStarted, new UIScrollView.OnDragNotification(onDragStarted));
		uiCenterOnChild.onFinished = (SpringPanel.OnFinished)Delegate.Combine(uiCenterOnChild.onFinished, new SpringPanel.OnFinished(OnCenterOnFinish));
		bottomScrollView.onMomentumMove = (UIScrollView.OnDragNotification)Delegate.Combine(bottomScrollView.onMomentumMove, new UIScrollView.OnDragNotification(OnScrollMoving));
		bottomScrollView.onStoppedMoving = (UIScrollView.OnDragNotification)Delegate.Combine(bottomScrollView.onStoppedMoving, new UIScrollView.OnDragNotification(OnScrollMoving));
		// The camera is pointed at the plot when the dialog shows; OnHide removes the preview that
		// UpdateUI creates.
		CitadelSystem.inst.FocusConstructionBuilding(targetPlot, mBuildingIcon, zoomFocusDis);
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
		CitadelSystem.inst.DeleteBuildingPreview();
		bottomScrollView.onDragStarted = (UIScrollView.OnDragNotification)Delegate.Remove(bottomScrollView.onDragStarted, new UIScrollView.OnDragNotification(onDragStarted));
		uiCenterOnChild.onFinished = (SpringPanel.OnFinished)Delegate.Remove(uiCenterOnChild.onFinished, new SpringPanel.OnFinished(OnCenterOnFinish));
		bottomScrollView.onMomentumMove = (UIScrollView.OnDragNotification)Delegate.Remove(bottomScrollView.onMomentumMove, new UIScrollView.OnDragNotification(OnScrollMoving));
		bottomScrollView.onStoppedMoving = (UIScrollView.OnDragNotification)Delegate.Remove(bottomScrollView.onStoppedMoving, new UIScrollView.OnDragNotification(OnScrollMoving));
	}

	public void OnBackBtnClick()
	{
		UIManager.inst.BackToPreDlg();
	}

	public void OnChooseClick()
	{
		if (currentRender != null)
		{
			// Only the type is passed on, and construction always starts at level 1.
			BuildingInfo data = ConfigManager.inst.DB_Building.GetData(currentRender.InternalID);
			UIManager.inst.OpenDlg("BuildingConstruction", new BuildingConstruction.Parameter
			{
				buildingid = data.Type,
				tarLevel = 1L,
				targetPlot = targetPlot
			}, true, true, true);
		}
	}

	public void OnScrollViewClick()
	{
		// A touch within 100 px of the screen's left edge steps to the previous item, anywhere
		// else to the next; the method names are the reverse of this.
		if (UICamera.currentTouch.pos.x < 100f)
		{
			OnScrollViewRightClick();
		}
		else
		{
			OnScrollViewLeftClick();
		}
	}

	private void OnScrollViewRightClick()
	{
		if (uiCenterOnChild.centeredObject != null)
		{
			ConstructionBuildingRender component = uiCenterOnChild.centeredObject.GetComponent<ConstructionBuildingRender>();
			// Clamped at 0, so at the first item it stays put; an uncentered item gives IndexOf
			// -1, which also clamps to 0.
			int num = Mathf.Max(0, renders.IndexOf(component) - 1);
			// Pooled renders beyond the current list are inactive and must never be selected.
			if (renders[num].gameObject.activeInHierarchy)
			{
				onDragStarted();
				currentRender = renders[num];
				UpdateUI();
				currentRender.HighLight();
				uiCenterOnChild.CenterOn(renders[num].transform);
			}
		}
	}

	private void OnScrollViewLeftClick()
	{
		if (uiCenterOnChild.centeredObject != null)
		{
			ConstructionBuildingRender component = uiCenterOnChild.centeredObject.GetComponent<ConstructionBuildingRender>();
			// Clamped at the last pooled render; the activeInHierarchy check stops it moving onto
			// hidden pool entries.
			int num = Mathf.Min(renders.Count - 1, renders.IndexOf(component) + 1);
			if (renders[num].gameObject.activeInHierarchy)
			{
				onDragStarted();
				currentRender = renders[num];
				UpdateUI();
				currentRender.HighLight();
				uiCenterOnChild.CenterOn(renders[num].transform);
			}
		}
	}

	private void PositionScrollView()
	{
		bottomScrollView.ResetPosition();
		// Centering is delayed 0.05 s so the grid has laid itself out after repositionNow;
		// centering at once would use stale positions.
		Invoke("LateCenterOn", 0.05f);
	}

	private void LateCenterOn()
	{
		if (currentRender != null)
		{
			uiCenterOnChild.CenterOn(currentRender.transform);
		}
	}

	private void Update()
	{
		if (bottomScrollView.isDragging)
		{
			Focus();
		}
	}

	private void OnScrollMoving()
	{
		Focus();
	}

	/// <summary>
	/// Selects whichever active render lies within 150 units horizontally of the panel centre,
	/// measured in panel space, while the list is dragged or drifting.
	/// </summary>
	private void Focus()
	{
		foreach (ConstructionBuildingRender render in renders)
		{
			Transform cachedTransform = bottomScrollView.panel.cachedTransform;
			Vector3[] worldCorners = bottomScrollView.panel.worldCorners;
			Vector3 vector = (worldCorners[2] + worldCorners[0]) * 0.5f;
			Vector3 vector2 = cachedTransform.InverseTransformPoint(render.transform.position);
			Vector3 vector3 = cachedTransform.InverseTransformPoint(vector);
			// Comparing InternalID prevents rebuilding the preview every frame for the item that
			// is already selected.
			if (Mathf.Abs((vector2 - vector3).x) < 150f && render.gameObject.activeInHierarchy && currentRender.InternalID != render.InternalID)
			{
				currentRender = render;
				UpdateUI();
				onDragStarted();
				currentRender.HighLight();
			}
		}
	}

	/// <summary>
	/// Ends the click lock set in OnRenderClick once the spring finishes on an item, so dragging
	/// works again.
	/// </summary>
	private void OnCenterOnFinish()
	{
		if (uiCenterOnChild.centeredObject != null)
		{
			isScrollMoving = false;
			bottomScrollView.enabled = true;
		}
	}

	private void InitUI()
	{
		// Plots under a SuperPlotController get a narrower, opaque background; all others get the
		// wide, half-transparent one.
		if (null != targetPlot.GetComponentInParent<SuperPlotController>())
		{
			dynaBG.width = 1712;
			dynaBG.alpha = 1f;
		}
		else
		{
			dynaBG.width = 3136;
			dynaBG.alpha = 0.57254905f;
		}
		CityManager inst = CityManager.inst;
		mBuildLabel.text = Utils.XLAT("id_uppercase_build");
		List<BuildingInfo> buildingInfosOfZone = ConfigManager.inst.DB_Building.GetBuildingInfosOfZone(zone);
		// Renders are pooled across shows: all are hidden, then only as many as needed are
		// reactivated. Nothing is selected until a listed building is.
		currentRender = null;
		foreach (ConstructionBuildingRender render in renders)
		{
			render.gameObject.SetActive(false);
		}
		List<ConstructionBuildingRender.RenderData> list = new List<ConstructionBuildingRender.RenderData>();
		for (int i = 0; i < buildingInfosOfZone.Count; i++)
		{
			BuildingInfo buildingInfo = buildingInfosOfZone[i];
			// A unique building that already exists (highest level above -1) is never offered
			// again.
			if (buildingInfo.Unique && inst.GetHighestBuildingLevelFor(buildingInfo.Type) > -1)
			{
				continue;
			}
			bool bRequirementsOk = IsRequirementsOk(buildingInfo.Type, 1);
			// Only types still below their build limit are listed; requirements just decide locked
			// or unlocked.
			if (inst.GetBuildingCount(buildingInfo.Type) < ConfigManager.inst.DB_ConfigRuralBuildingLimit.GetBuildingLimit(buildingInfo.Type))
			{
				list.Add(new ConstructionBuildingRender.RenderData(bRequirementsOk, buildingInfo));
			}
		}
		// Buildings that meet their requirements come first, then lower Priority first within each
		// group.
		list.Sort((ConstructionBuildingRender.RenderData a, ConstructionBuildingRender.RenderData b) => (a.bRequirementsOk == b.bRequirementsOk) ? (a.buildingInfo.Priority - b.buildingInfo.Priority) : ((!a.bRequirementsOk) ? 1 : (-1)));
		for (int j = 0; j < list.Count; j++)
		{
			if (j < renders.Count)
			{
				renders[j].gameObject.SetActive(true);
				renders[j].SetDetails(list[j], OnRenderClick, bottomScrollView);
				continue;
			}
			GameObject gameObject = NGUITools.AddChild(grid.gameObject, AssetManager.Instance.HandyLoad("Prefab/UI/Dialogs/Construction/BuildingRender") as GameObject);
			ConstructionBuildingRender component = gameObject.GetComponent<ConstructionBuildingRender>();
			component.SetDetails(list[j], OnRenderClick, bottomScrollView);
			renders.Add(component);
		}
		if (list.Count > 0)
		{
			currentRender = renders[0];
			// A requested type is preselected if it is in the list; otherwise the first item is
			// chosen.
			if (!string.IsNullOrEmpty(buildingType))
			{
				foreach (ConstructionBuildingRender render2 in renders)
				{
					if (render2.gameObject.activeSelf && render2.BuildingType == buildingType)
					{
						currentRender = render2;
						break;
					}
				}
			}
			onDragStarted();
			currentRender.HighLight();
			UpdateUI();
			grid.repositionNow = true;
		}
	}

	private void OnRenderClick(ConstructionBuildingRender render)
	{
		// Clicks are ignored while a centering spring from a previous click is still running.
		if (!isScrollMoving)
		{
			onDragStarted();
			currentRender = render;
			UpdateUI();
			render.HighLight();
			uiCenterOnChild.CenterOn(render.transform);
			isScrollMoving = true;
			// The scroll view is disabled during centering so drags cannot fight the spring.
			bottomScrollView.enabled = false;
		}
	}

	private int Compare(Transform a, Transform b)
	{
		bool isOK = a.GetComponent<ConstructionBuildingRender>().IsOK;
		bool isOK2 = b.GetComponent<ConstructionBuildingRender>().IsOK;
		long internalID = a.GetComponent<ConstructionBuildingRender>().InternalID;
		long internalID2 = b.GetComponent<ConstructionBuildingRender>().InternalID;
		if (isOK == isOK2)
		{
			return (int)(internalID - internalID2);
		}
		return isOK ? (-1) : 1;
	}

	private void UpdateUI()
	{
		buildingName.text = Utils.XLAT(currentRender.BuildingType + "_name");
		buidingDescription.text = Utils.XLAT(currentRender.BuildingType + "_description");
		// The count and limit are shown only in zone 1, e.g. "2 / 4".
		if (zone == 1)
		{
			limitLable.gameObject.SetActive(true);
			limitLableName.gameObject.SetActive(true);
			limitLable.text = CityManager.inst.GetBuildingCount(currentRender.BuildingType) + " / " + ConfigManager.inst.DB_ConfigRuralBuildingLimit.GetBuildingLimit(currentRender.BuildingType);
		}
		else
		{
			limitLable.gameObject.SetActive(false);
			limitLableName.gameObject.SetActive(false);
		}
		CitadelSystem.inst.CreateBuildingPreview(currentRender.BuildingType, targetPlot.GetComponent<CityPlotController>().SlotId);
	}

	private bool CheckRequirement(string idStr, int reqValue)
	{
		// A required value below 1 means the slot is unused and passes.
		if (reqValue < 1)
		{
			return true;
		}
		int result = -1;
		// A failed parse leaves result 0, which is then checked as both an item id and a building
		// id.
		int.TryParse(idStr, out result);
		// Owning at least one of the item with this id satisfies the requirement outright.
		if (ItemBag.Instance.GetItemCount(result) > 0)
		{
			return true;
		}
		string empty = string.Empty;
		if (idStr != string.Empty && ConfigManager.inst.DB_Building.GetData(result) != null)
		{
			empty = ConfigManager.inst.DB_Building.GetData(result).Type;
		}
		// Otherwise the id is read as a building config id, and the best owned building of that
		// type must be at least reqValue.
		int highestBuildingLevelFor = CityManager.inst.GetHighestBuildingLevelFor(empty);
		int num = reqValue;
		if (highestBuildingLevelFor < num)
		{
			return false;
		}
		return true;
	}

	private bool IsRequirementsOk(string refName, int level)
	{
		// A type with no level config is always treated as locked.
		BuildingInfo data = ConfigManager.inst.DB_Building.GetData(refName, level);
		if (data == null)
		{
			return false;
		}
		if (!CheckRequirement(data.Requirement_ID_1, data.Requirement_Value_1))
		{
			return false;
		}
		if (!CheckRequirement(data.Requirement_ID_2, data.Requirement_Value_2))
		{
			return false;
		}
		if (!CheckRequirement(data.Requirement_ID_3, data.Requirement_Value_3))
		{
			return false;
		}
		if (!CheckRequirement(data.Requirement_ID_4, data.Requirement_Value_4))
		{
			return false;
		}
		return true;
	}

	private void onDragStarted()
	{
		foreach (ConstructionBuildingRender render in renders)
		{
			render.UnHighLight();
		}
	}
}
