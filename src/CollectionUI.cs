/*
 * Base city circle button configured from a CityCircleBtnPara. InitCollectionUI sets the atlas,
 * sprite, click callbacks and an optional attachment. Open shifts the button 5 units along local z
 * and calls ChangeParentBCSts(false); Close calls it with true and destroys the object. Update
 * rescales the button every frame, and the IRecycle hooks are empty.
 */
using UnityEngine;

public class CollectionUI : CityTouchCircleBtn, IRecycle
{
	public enum CollectionType
	{
		TrainSoldier,
		TrainDefence,
		CollectionRes,
		IdleHint
	}

	protected CityCircleBtnPara mPara;

	private CollectionType ct;

	public CollectionType CT => ct;

	public override void Open(Transform parent)
	{
		base.Open(parent);
		Vector3 localPosition = base.transform.localPosition;
		localPosition.z += -5f;
		base.transform.localPosition = localPosition;
		ChangeParentBCSts(false);
	}

	public override void Close()
	{
		base.Close();
		ChangeParentBCSts(true);
		base.gameObject.SetActive(false);
		// Destroy only takes effect at the end of the frame, so the button is deactivated and
		// unparented first. This keeps it out of the parent's child lookup in OpenCollectionUI.
		base.transform.parent = null;
		Object.Destroy(base.gameObject);
	}

	public virtual void InitCollectionUI(CityCircleBtnPara para, CollectionType ct)
	{
		mPara = para;
		AdjustAtlas(esPair[para.at]);
		useUS.spriteName = para.spritename;
		et.onClick.Clear();
		et.onClick.Add(para.ed);
		// Close is appended after the caller's delegate, so the callback runs before teardown.
		if (para.closeAfterClick)
		{
			et.onClick.Add(new EventDelegate(Close));
		}
		this.ct = ct;
		if (null != para.attachment)
		{
			// The attachment prefab is cloned under this button and renamed to attatchname. It is
			// seeded only if it carries a CityTouchCircleBtnAttachment.
			GameObject attachment = Utils.DuplicateGOB(para.attachment, base.transform);
			attachment.name = attatchname;
			CityTouchCircleBtnAttachment btnAttachment = attachment.GetComponent<CityTouchCircleBtnAttachment>();
			if (null != btnAttachment)
			{
				btnAttachment.SeedData(para.attachmentpara);
			}
		}
	}

	public void SetSmallCollider()
	{
		BoxCollider boxCollider = GetComponent<BoxCollider>();
		boxCollider.center = new Vector3(0f, 260f, 0f);
		boxCollider.size = new Vector3(200f, 200f, 0f);
	}

	public void OnInitialize()
	{
	}

	public void OnFinalize()
	{
	}

	protected override void Awake()
	{
		base.Awake();
	}

	private void Update()
	{
		ScaleInCity();
	}
}
