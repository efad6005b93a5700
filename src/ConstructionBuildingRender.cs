/*
 * One selectable entry in the construction picker's scroll list. SetDetails takes a RenderData
 * pair of building config and requirements flag and derives the icon prefab path from the config's
 * image path. It replaces the old icon child with a new instance, shows the lock overlay when
 * requirements fail, clears the highlight and binds dragging to the given scroll view. Clicks go
 * to the callback supplied by the owning dialog, and that dialog also calls HighLight and
 * UnHighLight.
 */
using System;
using UnityEngine;

public class ConstructionBuildingRender : MonoBehaviour
{
	/// <summary>
	/// Pairs a building config row with whether its level-1 requirements are met; the dialog sorts
	/// entries on both.
	/// </summary>
	public class RenderData
	{
		public BuildingInfo buildingInfo;

		public bool bRequirementsOk;

		public RenderData(bool bRequirementsOk, BuildingInfo buildingInfo)
		{
			this.buildingInfo = buildingInfo;
			this.bRequirementsOk = bRequirementsOk;
		}
	}

	public UITexture mBuildingIcon;

	public UILabel mBuildingName;

	public GameObject lockImage;

	public GameObject selectImage;

	public UIWidget uI2DSpriteIcon;

	private bool isOK;

	private long interalID;

	private string iconName;

	private BuildingInfo buildingInfo;

	private string buildingType;

	public Action<ConstructionBuildingRender> OnUnitRenderClick;

	public bool IsOK
	{
		get
		{
			return isOK;
		}
		set
		{
			isOK = value;
		}
	}

	public long InternalID
	{
		get
		{
			return interalID;
		}
		set
		{
			interalID = value;
		}
	}

	public string IconName => iconName;

	/// <summary>
	/// Reads the stored config, so it is valid only after SetDetails has run.
	/// </summary>
	public string BuildingName => buildingInfo.ID;

	public string BuildingType => buildingType;

	public void SetDetails(RenderData data, Action<ConstructionBuildingRender> OnUnitRenderClick, UIScrollView scrollView)
	{
		this.OnUnitRenderClick = OnUnitRenderClick;
		// For example, an image path of X gives Prefab/UI/BuildingPrefab/ui_X_l1.
		iconName = "Prefab/UI/BuildingPrefab/ui_" + data.buildingInfo.Building_ImagePath + "_l1";
		IsOK = data.bRequirementsOk;
		InternalID = data.buildingInfo.internalId;
		buildingType = data.buildingInfo.Type;
		buildingInfo = data.buildingInfo;
		mBuildingName.text = Utils.XLAT(buildingInfo.Type + "_name");
		GameObject iconPrefab = AssetManager.Instance.HandyLoad(iconName, null) as GameObject;
		// Old icons are removed only when the new prefab loads, so a failed load keeps the
		// previous icon.
		if (iconPrefab != null)
		{
			// Destroy is deferred to the end of the frame, so childCount stays fixed during this
			// loop and every old child is reached.
			for (int i = 0; i < uI2DSpriteIcon.transform.childCount; i++)
			{
				UnityEngine.Object.Destroy(uI2DSpriteIcon.transform.GetChild(i).gameObject);
			}
			GameObject iconObject = NGUITools.AddChild(uI2DSpriteIcon.gameObject, iconPrefab);
			UI2DSprite sprite = iconObject.GetComponent<UI2DSprite>();
			sprite.depth = 25;
		}
		// A locked entry still gets its icon and name and can still be selected; only the overlay
		// differs.
		if (IsOK)
		{
			lockImage.SetActive(false);
		}
		else
		{
			lockImage.SetActive(true);
		}
		UnHighLight();
		GetComponent<UIDragScrollView>().scrollView = scrollView;
	}

	public void HighLight()
	{
		selectImage.SetActive(true);
	}

	public void UnHighLight()
	{
		selectImage.SetActive(false);
	}

	public void OnClick()
	{
		if (OnUnitRenderClick != null)
		{
			OnUnitRenderClick(this);
		}
	}
}
