/*
 * Lazily created singleton that spawns collection buttons under a parent. The first
 * OpenCollectionUI call loads both prefab templates. Each call then refuses to add a second button
 * where one already exists, clones the resource template for CollectionRes and the general one for
 * every other type, and initializes the clone before opening it. Dispose clears the templates and
 * the instance, so the next access reloads everything.
 */
using UnityEngine;

public class CollectionUIManager
{
	private const string path1 = "Prefab/City/CollectionUI";

	private const string path2 = "Prefab/City/CollectionResUI";

	private static CollectionUIManager _instance;

	private GameObject template1;

	private GameObject template2;

	private bool inited;

	public static CollectionUIManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new CollectionUIManager();
			}
			return _instance;
		}
	}

	private void Init()
	{
		template1 = (AssetManager.Instance.HandyLoad("Prefab/City/CollectionUI") as GameObject);
		template2 = (AssetManager.Instance.HandyLoad("Prefab/City/CollectionResUI") as GameObject);
	}

	public CollectionUI OpenCollectionUI(Transform parent, CityCircleBtnPara para, CollectionUI.CollectionType ct = CollectionUI.CollectionType.TrainSoldier)
	{
		if (!inited)
		{
			inited = true;
			Init();
		}
		CollectionUI componentInChildren = parent.GetComponentInChildren<CollectionUI>();
		// Returns null when the parent already has an active button, so callers must handle a null
		// result.
		if (null != componentInChildren)
		{
			return null;
		}
		GameObject gameObject;
		switch (ct)
		{
		default:
			gameObject = Utils.DuplicateGOB(template1, parent);
			break;
		case CollectionUI.CollectionType.CollectionRes:
			gameObject = Utils.DuplicateGOB(template2, parent);
			break;
		}
		CollectionUI component = gameObject.GetComponent<CollectionUI>();
		// Init must come before Open, because Open and its overrides rely on the parameters set
		// here.
		component.InitCollectionUI(para, ct);
		component.Open(parent);
		return component;
	}

	internal void Dispose()
	{
		inited = false;
		template1 = null;
		template2 = null;
		_instance = null;
	}
}
