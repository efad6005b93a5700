/*
 * A sprite view for dragons that plays the extra vfx listed in its DragonViewData once loaded. It
 * can tint the main material's _Color, or change only its alpha, and it orients the model by
 * resetting its rotation and applying fixed tilts around a look direction.
 */
using UnityEngine;
using Vfx;

public class DragonView : SpriteView
{
    #region 生命周期
    protected override void OnLoad()
    {
        base.OnLoad();

        // 播放Vfx
        DragonViewData data = ViewData as DragonViewData;
        if(data != null && data.vfxs != null)
        {
            for(int i = 0; i < data.vfxs.Length; ++i)
            {
                // Each vfx asset listed in the view data starts after the base load finishes.
                PlayVfx(data.vfxs[i]);
            }
        }
    }
    #endregion


    #region 接口
    public void SetColor(Color color)
    {
        DragonViewData data = ViewData as DragonViewData;
        if(data == null)
        {
            return;
        }
        // The color is kept on the view data even when the renderer is missing, but the material
        // is only updated when the renderer exists.
        data.color = color;

        if(MainRenderer == null)
        {
            return;
        }
        MainRenderer.material.SetColor("_Color", color);
    }

    public void SetAlpha(float alpha)
    {
        DragonViewData data = ViewData as DragonViewData;
        if(data == null)
        {
            return;
        }

        if(MainRenderer == null)
        {
            return;
        }
        // Reading the current material color first means that only the alpha channel changes. The
        // alpha is not stored on the view data.
        Color color = MainRenderer.material.GetColor("_Color");
        color.a = alpha;
        MainRenderer.material.SetColor("_Color", color);
    }

    public void RotateInKingdom(Vector3 dir)
    {
        if(GameObject != null)
        {
            // The rotation is rebuilt from identity each call: tilt -30 degrees about world X,
            // face along dir keeping the current up, then tilt -20 degrees about the object's own
            // right axis.
            GameObject.transform.rotation = Quaternion.identity;
            GameObject.transform.RotateAround(transform.position, Vector3.right, -30);
            GameObject.transform.LookAt(GameObject.transform.position + dir, GameObject.transform.up);
            GameObject.transform.RotateAround(transform.position, GameObject.transform.right, -20);
        }
    }

    public override void FaceTo(Transform target)
    {
        if(GameObject != null)
        {
            GameObject.transform.rotation = Quaternion.identity;
            GameObject.transform.RotateAround(transform.position, Vector3.right, -30);
            // This uses the same steps as RotateInKingdom, but faces the target's position instead
            // of a direction.
            GameObject.transform.LookAt(target.position, GameObject.transform.up);
            GameObject.transform.RotateAround(transform.position, GameObject.transform.right, -20);
        }
    }
    #endregion
}
