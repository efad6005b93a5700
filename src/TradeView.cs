using System;
using DB;
using UnityEngine;

/// <summary>
/// Same as the base load except that it uses the trade walking model. The callback is still dropped
/// if the view was disposed during the load.
/// </summary>
public class TradeView : MarchView
{
	public override void CreateModelFromResource(Action<GameObject> callback)
	{
		bool flag = callback == null;
		if (!flag)
		{
			AssetManager.Instance.LoadAsync("Prefab/TroopModels/Trade_Walk", delegate(UnityEngine.Object obj, bool ret)
			{
				bool flag2 = ret && this.isLoading;
				if (flag2)
				{
					GameObject obj2 = UnityEngine.Object.Instantiate(obj as GameObject);
					callback(obj2);
				}
				AssetManager.Instance.UnLoadAsset("Prefab/TroopModels/Trade_Walk", null, null);
			}, null);
		}
	}
}
