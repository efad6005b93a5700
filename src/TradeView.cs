/*
 * Trade march view that differs from the base only in loading the trade walk prefab. It keeps the
 * base's isLoading check and unloads the asset after each load.
 */
using System;
using DB;
using UnityEngine;

public class TradeView : MarchView
{
	public override void CreateModelFromResource(Action<GameObject> callback)
	{
		if (callback != null)
		{
			AssetManager.Instance.LoadAsync("Prefab/TroopModels/Trade_Walk", delegate(UnityEngine.Object obj, bool ret)
			{
				if (ret && this.isLoading)
				{
					GameObject model = UnityEngine.Object.Instantiate(obj as GameObject);
					callback(model);
				}
				AssetManager.Instance.UnLoadAsset("Prefab/TroopModels/Trade_Walk", null, null);
			}, null);
		}
	}
}
