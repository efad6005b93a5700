/*
 * Shows a level-up toast: SeedData puts the string argument into the label, and Play starts a
 * coroutine that spawns a VFX on the toast, hands the label to the child RenderQueueModifier with
 * the BACK type, deletes the VFX after two seconds and marks the toast played.
 */
using UnityEngine;
using System.Collections;
using System;
using I2.Loc;

public class LevelUpToast : ToastDialog
{
	private const string vfxPath = "Prefab/VFX/exp01";

	public UILabel content;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	public override void SeedData(System.Object args)
	{
		content.text = args as string;
	}

	public override void Play()
	{
		isplaying = true;
		StartCoroutine(Animation());
	}

	IEnumerator Animation()
	{
		

		long fxHandle = VfxManager.Instance.CreateAndPlay(vfxPath, transform);
		RenderQueueModifier modifier = GetComponentInChildren<RenderQueueModifier>();
		modifier.m_target = content;
		modifier.m_type = RenderQueueModifier.RenderType.BACK;
		yield return new WaitForSeconds(2);
		VfxManager.Instance.Delete(fxHandle);

		isplaying = false;
		played = true;

	}
}
