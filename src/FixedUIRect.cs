/*
 * On devices reported as iPhone X, fits this UIPanel by setting its clipping to
 * ConstrainButDontClip and its base clip region from the root's manual height, with a width factor
 * chosen by type. SAVE_AREA also shrinks and raises the panel. It runs on both OnEnable and Start,
 * and since every value is set outright, repeated runs give the same result.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class FixedUIRect : MonoBehaviour {
	public enum SAVE_AREA { 
		FULL_SCREEN, 
		SAVE_AREA_WITH_BOTTOM, 
		SAVE_AREA,	//收缩(伸缩)黑色安全边界
	}

	public SAVE_AREA type = SAVE_AREA.FULL_SCREEN;
	public float IPHONE_X_SAVE_RASIO = 0.965f;	//牺牲比例
	private UIPanel panel;

	void OnEnable()
	{
		FixClipRegion ();
	}

	void Start () 
	{
		FixClipRegion ();
	}

	void FixClipRegion()
	{
		panel = GetComponent<UIPanel> ();
		if (panel != null) 
		{
			if (NativeManager.inst.IsIPHONEX ())
			{
				if (panel.root != null) 
				{
					panel.clipping = UIDrawCall.Clipping.ConstrainButDontClip;

					if (type == SAVE_AREA.SAVE_AREA_WITH_BOTTOM)
					{
						panel.baseClipRegion = new Vector4(0, 0, panel.root.manualHeight*2.0186667f, panel.root.manualHeight );
					}
					else if (type == SAVE_AREA.SAVE_AREA)
					{
						panel.baseClipRegion = new Vector4(0, 0, panel.root.manualHeight*2.0933332f, panel.root.manualHeight);
						// With the default ratio 0.965 and a manual height of 750, yAdjust is
						// 0.035 * 750 / 2 = 13.125 and the scale is 0.965.
						float yAdjust = (1 - IPHONE_X_SAVE_RASIO) * panel.root.manualHeight / 2.0f;
						gameObject.transform.localPosition = new Vector3 (0, yAdjust);
						float scale = IPHONE_X_SAVE_RASIO;
						gameObject.transform.localScale = scale * Vector3.one;
					}
					else
					{
						panel.baseClipRegion = new Vector4(0, 0, panel.root.manualHeight*2.1653333f, panel.root.manualHeight );
					}

					
				} 
			
			}
		}
	}
}
