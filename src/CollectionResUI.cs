/*
 * A collection button that also fires when a finger hover enters it. InitCollectionUI adds the
 * caller's callback and a self-close to drag start and subscribes to the hover detector. Close
 * unsubscribes and locks city camera input before the base teardown.
 */
using UI;
using UnityEngine;

public class CollectionResUI : CollectionUI
{
	public override void Open(Transform parent)
	{
		base.Open(parent);
	}

	public override void Close()
	{
		UIManager.inst.cityCamera.LockInput = true;
		UIManager.inst.GetComponent<FingerHoverDetector>().OnFingerHover -= OnHoverd;
		base.Close();
	}

	public override void InitCollectionUI(CityCircleBtnPara para, CollectionType ct)
	{
		base.InitCollectionUI(para, ct);
		et.onDragStart.Clear();
		et.onDragStart.Add(para.ed);
		et.onDragStart.Add(new EventDelegate(Close));
		UIManager.inst.GetComponent<FingerHoverDetector>().OnFingerHover += OnHoverd;
	}

	private void OnHoverd(FingerHoverEvent eventData)
	{
		// Only a hover that enters this button's own object counts. It runs the stored callback
		// and then closes, and closing also unsubscribes this handler.
		if (eventData.Phase == FingerHoverPhase.Enter && eventData.Selection == base.gameObject)
		{
			mPara.ed.Execute();
			Close();
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}

	private void OnDestroy()
	{
		if (GameEngine.IsAvailable && !GameEngine.IsShuttingDown)
		{
			Close();
		}
	}
}
