/*
 * Writes the two coordinate strings from XYComponentData into the x and y labels.
 */
using UnityEngine;

public class XYComponent : ComponentRenderBase
{
	public UILabel x;
	public UILabel y;
	public UITexture texture;
	
	void Start()
	{
	}
	
	public override void Init ()
	{
		base.Init ();
		XYComponentData _data = data as XYComponentData;
		x.text = _data.x.ToString();
		y.text = _data.y.ToString();
	}
}

public class XYComponentData : IComponentData 
{
	public string x;
	public string y;
}
