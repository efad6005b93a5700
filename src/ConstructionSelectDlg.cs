/*
 * Dialog for choosing a building to construct on an empty plot. OnOpen stores the zone, the plot
 * and an optional preferred type. OnShow builds the list, schedules centering, hooks the scroll
 * and centering callbacks and asks CitadelSystem to focus the plot; OnHide deletes the preview and
 * unhooks the same callbacks. The selection lives in currentRender and changes through clicks on
 * entries, taps on either side of the list, or dragging an entry to the middle. Each change clears
 * every highlight, refreshes the name, description, limit and preview, then highlights the new
 * entry. Choosing opens the construction dialog at level 1 for the selected type.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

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

	/// <summary>
	/// Pool of entry components, grown as needed and reused between shows. After InitUI only the
	/// first N entries are active.
	/// </summary>
	private List<ConstructionBuildingRender> renders = new List<ConstructionBuildingRender>();

	private ConstructionBuildingRender currentRender;

	private int zone;

	private GameObject targetPlot;

	/// <summary>
	/// Set while a click-driven centering runs. It blocks further entry clicks and keeps the scroll
	/// view disabled until OnCenterOnFinish.
	/// </summary>
	private bool isScrollMoving;

	/// <summary>
	/// Optional type to preselect; when empty, the first sorted entry is selected.
	/// </summary>
	private string buildingType = string.Empty;

	public override void OnCreate(UIControler.UIParameter orgParam)
	{
		base.OnCreate(orgParam);
	}

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		// The parameter is cast with as, so orgParam must be a Parameter for the reads below to
		// work.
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
		// Handlers are added on each show and removed in OnHide with equal delegates (same method,
		// same instance), so Remove drops the matching entry and repeated shows do not stack
		// handlers.
		bottomScrollView.onDragStarted = (UIScrollView.OnDragNotification)Delegate.Combine(bottomScrollView.onDragStarted, new UIScrollView.OnDragNotification(onDragStarted));
		uiCenterOnChild.onFinished = (SpringPanel.OnFinished)Delegate.Combine(uiCenterOnChild.onFinished, new SpringPanel.OnFinished(OnCenterOnFinish));
		bottomScrollView.onMomentumMove = (UIScrollView.OnDragNotification)Delegate.Combine(bottomScrollView.onMomentumMove, new UIScrollView.OnDragNotification(OnScrollMoving));
		bottomScrollView.onStoppedMoving = (UIScrollView.OnDragNotification)Delegate.Combine(bottomScrollView.onStoppedMoving, new UIScrollView.OnDragNotification(OnScrollMoving));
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
			// The render's internal ID fetches its config row, and only its Type is passed on,
			// with target level 1.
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
		// A touch left of x = 100 screen pixels calls OnScrollViewRightClick, which steps back one
		// entry; any other touch steps forward.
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
			ConstructionBuildingRender centeredRender = uiCenterOnChild.centeredObject.GetComponent<ConstructionBuildingRender>();
			// Clamped at 0, so tapping while the first entry is centered re-selects it. IndexOf
			// returns -1 for an object not in renders, and that also clamps to 0.
			int prevIndex = Mathf.Max(0, renders.IndexOf(centeredRender) - 1);
			if (renders[prevIndex].gameObject.activeInHierarchy)
			{
				onDragStarted();
				currentRender = renders[prevIndex];
				UpdateUI();
				currentRender.HighLight();
				uiCenterOnChild.CenterOn(renders[prevIndex].transform);
			}
		}
	}

	private void OnScrollViewLeftClick()
	{
		if (uiCenterOnChild.centeredObject != null)
		{
			ConstructionBuildingRender centeredRender = uiCenterOnChild.centeredObject.GetComponent<ConstructionBuildingRender>();
			// Clamped to the last pooled index. Inactive pooled entries beyond the shown list fail
			// the active check, so stepping stops at the last visible entry.
			int nextIndex = Mathf.Min(renders.Count - 1, renders.IndexOf(centeredRender) + 1);
			if (renders[nextIndex].gameObject.activeInHierarchy)
			{
				onDragStarted();
				currentRender = renders[nextIndex];
				UpdateUI();
				currentRender.HighLight();
				uiCenterOnChild.CenterOn(renders[nextIndex].transform);
			}
		}
	}

	private void PositionScrollView()
	{
		bottomScrollView.ResetPosition();
		// Centering waits 0.05 s, because InitUI has only flagged the grid for repositioning, and
		// CenterOn reads entry positions.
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
		// While the user drags, the selection follows whichever entry crosses the middle of the
		// panel.
		if (bottomScrollView.isDragging)
		{
			Focus();
		}
	}

	private void OnScrollMoving()
	{
		Focus();
	}

	private void Focus()
	{
		foreach (ConstructionBuildingRender render in renders)
		{
			Transform cachedTransform = bottomScrollView.panel.cachedTransform;
			Vector3[] worldCorners = bottomScrollView.panel.worldCorners;
			// Corners 0 and 2 are opposite corners of the panel, so their midpoint is the panel's
			// center.
			Vector3 centerWorldPos = (worldCorners[2] + worldCorners[0]) * 0.5f;
			Vector3 renderPos = cachedTransform.InverseTransformPoint(render.transform.position);
			Vector3 centerPos = cachedTransform.InverseTransformPoint(centerWorldPos);
			// An active entry within 150 panel-local units of the center, horizontally, becomes
			// current. The ID check stops an already selected entry from refreshing the preview on
			// every frame.
			if (Mathf.Abs((renderPos - centerPos).x) < 150f && render.gameObject.activeInHierarchy && currentRender.InternalID != render.InternalID)
			{
				currentRender = render;
				UpdateUI();
				onDragStarted();
				currentRender.HighLight();
			}
		}
	}

	private void OnCenterOnFinish()
	{
		if (uiCenterOnChild.centeredObject != null)
		{
			// Re-enables the scroll view that OnRenderClick disabled, once a centering has landed
			// on an object.
			isScrollMoving = false;
			bottomScrollView.enabled = true;
		}
	}

	private void InitUI()
	{
		// Plots under a SuperPlotController get a narrower, opaque background; other plots get a
		// wider, translucent one.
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
		CityManager cityManager = CityManager.inst;
		mBuildLabel.text = Utils.XLAT("id_uppercase_build");
		List<BuildingInfo> buildingInfosOfZone = ConfigManager.inst.DB_Building.GetBuildingInfosOfZone(zone);
		// Renders are pooled across shows: all are hidden, then only as many as needed are
		// reactivated. Nothing is selected until a listed building is.
		currentRender = null;
		foreach (ConstructionBuildingRender render in renders)
		{
			render.gameObject.SetActive(false);
		}
		List<ConstructionBuildingRender.RenderData> renderDataList = new List<ConstructionBuildingRender.RenderData>();
		for (int i = 0; i < buildingInfosOfZone.Count; i++)
		{
			BuildingInfo buildingInfo = buildingInfosOfZone[i];
			// Unique types that are already built (highest level above -1) are left out.
			if (buildingInfo.Unique && cityManager.GetHighestBuildingLevelFor(buildingInfo.Type) > -1)
			{
				continue;
			}
			// Requirements are checked for level 1, the same level OnChooseClick requests.
			bool bRequirementsOk = IsRequirementsOk(buildingInfo.Type, 1);
			// Types at or over their building limit are left out, while locked types under the
			// limit still appear.
			if (cityManager.GetBuildingCount(buildingInfo.Type) < ConfigManager.inst.DB_ConfigRuralBuildingLimit.GetBuildingLimit(buildingInfo.Type))
			{
				renderDataList.Add(new ConstructionBuildingRender.RenderData(bRequirementsOk, buildingInfo));
			}
		}
		// Entries with met requirements come first, then ascending Priority within each group. For
		// example, priorities 3 (met), 1 (locked) and 2 (met) sort as 2, 3, 1.
		renderDataList.Sort((ConstructionBuildingRender.RenderData a, ConstructionBuildingRender.RenderData b) => (a.bRequirementsOk == b.bRequirementsOk) ? (a.buildingInfo.Priority - b.buildingInfo.Priority) : ((!a.bRequirementsOk) ? 1 : (-1)));
		for (int j = 0; j < renderDataList.Count; j++)
		{
			// Pool entries are reused in order, and new ones are instantiated from the prefab only
			// beyond the pool's size.
			if (j < renders.Count)
			{
				renders[j].gameObject.SetActive(true);
				renders[j].SetDetails(renderDataList[j], OnRenderClick, bottomScrollView);
				continue;
			}
			GameObject renderObject = NGUITools.AddChild(grid.gameObject, AssetManager.Instance.HandyLoad("Prefab/UI/Dialogs/Construction/BuildingRender") as GameObject);
			ConstructionBuildingRender newRender = renderObject.GetComponent<ConstructionBuildingRender>();
			newRender.SetDetails(renderDataList[j], OnRenderClick, bottomScrollView);
			renders.Add(newRender);
		}
		if (renderDataList.Count > 0)
		{
			// Defaults to the first sorted entry. An active entry of the preferred type replaces
			// it; activeSelf skips hidden pooled entries.
			currentRender = renders[0];
			if (!string.IsNullOrEmpty(buildingType))
			{
				foreach (ConstructionBuildingRender render in renders)
				{
					if (render.gameObject.activeSelf && render.BuildingType == buildingType)
					{
						currentRender = render;
						break;
					}
				}
			}
			// Clears all highlights before marking the chosen entry.
			onDragStarted();
			currentRender.HighLight();
			UpdateUI();
			grid.repositionNow = true;
		}
	}

	private void OnRenderClick(ConstructionBuildingRender render)
	{
		// Ignored while an earlier click's centering is still running.
		if (!isScrollMoving)
		{
			onDragStarted();
			currentRender = render;
			UpdateUI();
			render.HighLight();
			uiCenterOnChild.CenterOn(render.transform);
			isScrollMoving = true;
			// Dragging is disabled during the spring move; OnCenterOnFinish enables it again.
			bottomScrollView.enabled = false;
		}
	}

	private int Compare(Transform a, Transform b)
	{
		bool isOkA = a.GetComponent<ConstructionBuildingRender>().IsOK;
		bool isOkB = b.GetComponent<ConstructionBuildingRender>().IsOK;
		long internalIdA = a.GetComponent<ConstructionBuildingRender>().InternalID;
		long internalIdB = b.GetComponent<ConstructionBuildingRender>().InternalID;
		if (isOkA == isOkB)
		{
			return (int)(internalIdA - internalIdB);
		}
		return isOkA ? (-1) : 1;
	}

	private void UpdateUI()
	{
		buildingName.text = Utils.XLAT(currentRender.BuildingType + "_name");
		buidingDescription.text = Utils.XLAT(currentRender.BuildingType + "_description");
		// Only zone 1 shows the built count against the limit, for example "2 / 4".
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
		// Requests a preview of the selected type on the plot's slot, and OnHide deletes it. The
		// plot must carry a CityPlotController.
		CitadelSystem.inst.CreateBuildingPreview(currentRender.BuildingType, targetPlot.GetComponent<CityPlotController>().SlotId);
	}

	private bool CheckRequirement(string idStr, int reqValue)
	{
		// Values below 1 always pass, for example 0.
		if (reqValue < 1)
		{
			return true;
		}
		int id = -1;
		// A failed parse leaves id 0, which is then checked as both an item id and a building
		// id.
		int.TryParse(idStr, out id);
		// Owning any item with this ID satisfies the requirement straight away, before any
		// building check.
		if (ItemBag.Instance.GetItemCount(id) > 0)
		{
			return true;
		}
		string requiredType = string.Empty;
		// When the ID is empty or names no building, requiredType stays empty for the lookup
		// below.
		if (idStr != string.Empty && ConfigManager.inst.DB_Building.GetData(id) != null)
		{
			requiredType = ConfigManager.inst.DB_Building.GetData(id).Type;
		}
		int highestLevel = CityManager.inst.GetHighestBuildingLevelFor(requiredType);
		// Passes when the highest built level of that type reaches the value. For example, level 5
		// meets requirement 5, but level 4 does not.
		if (highestLevel < reqValue)
		{
			return false;
		}
		return true;
	}

	private bool IsRequirementsOk(string refName, int level)
	{
		// A missing config row for this type and level counts as not met. Otherwise all four
		// requirement pairs must pass; they are checked in order and the check stops at the first
		// failure.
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
		// Clears every pooled entry, active or not; callers highlight the new selection
		// afterwards.
		foreach (ConstructionBuildingRender render in renders)
		{
			render.UnHighLight();
		}
	}
}
