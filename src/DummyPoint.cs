/*
 * Provides throwaway transforms that act as vfx targets at arbitrary positions. Create makes a
 * bare template on first use, spawns a copy through PrefabManagerEx at the given position and
 * returns its component. Destory returns the copy through the same manager.
 */
using Vfx;
using UnityEngine;

/// <summary>
/// 配合Vfx.MoveTarget使用
/// 用于创建一个临时的Vfx.IVfxTarget
/// </summary>
public class DummyPoint : MonoBehaviour, IVfxTarget
{
	public static DummyPoint Template = null;

	public Transform GetDummyPoint(string key)
    {
		// The key is ignored, and every locator resolves to this point's own transform.
		return transform;
    }

	public static DummyPoint Create(Vector3 position, Transform parent = null)
	{
		if (Template == null) {
			GameObject templateObj = new GameObject ();
			templateObj.name = "DummyTemplate";
			templateObj.transform.position = Vector3.zero;
			Template = templateObj.AddComponent<DummyPoint>(); 
		}
        
        if(parent == null)
		    parent = Template.transform;

        GameObject obj = PrefabManagerEx.Instance.Spawn(Template.gameObject, parent);

        // 设置点的位置
        obj.transform.position = position;
        return obj.GetComponent<DummyPoint>();
	}

	public static void Destory(DummyPoint point)
	{
		if (point == null)
			return;
		PrefabManagerEx.Instance.Destroy(point.gameObject);
	}

    #region IVfxTarget的实现
    Transform IVfxTarget.transform
    {
        get
        {
            return transform;
        }
    }
    #endregion
}
