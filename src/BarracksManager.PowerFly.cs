/*
 * Spawns a power-fly effect at the source building, placed in the local space of the target's
 * parent. It then hands the effect to a Shooter added to the target, which moves it to the target
 * and removes both when it finishes.
 */
using UnityEngine;

public partial class BarracksManager
{
    private const string POWER_FLY_PATH = "Prefab/VFX/fx_power_fly";

    /// <summary>
    /// Flies a power mark from the building to the HUD's power value after troops are collected.
    /// </summary>
    private void Shoot(Transform from, Transform to)
    {
        if (from == null || to == null)
        {
            return;
        }
        // Both positions are taken in this parent's local space, so begin and to.localPosition
        // share one frame; a target with no parent uses itself.
        Transform parent = to.parent != null ? to.parent : to;
        Object asset = AssetManager.Instance.HandyLoad(POWER_FLY_PATH, null);
        // Without the effect asset an empty object flies instead, so the Shooter and its clean-up
        // run the same way.
        GameObject mark = asset != null ? Object.Instantiate(asset) as GameObject : new GameObject("PowerFly");
        mark.transform.parent = parent;
        mark.transform.localScale = Vector3.one;
        Vector3 begin = parent.InverseTransformPoint(from.position);
        mark.transform.localPosition = begin;
        // The mark takes the target's layer so it renders together with the target.
        NGUITools.SetLayer(mark, to.gameObject.layer);

        // Each shot adds its own Shooter, destroyed with the mark in onFinished, so shots that
        // overlap share no state.
        Shooter shooter = to.gameObject.AddComponent<Shooter>();
        Shooter.ShooterPara para = new Shooter.ShooterPara();
        para.go = mark;
        para.begin = begin;
        para.end = to.localPosition;
        para.initspeed = Vector3.up;
        para.onFinished = () =>
        {
            Object.Destroy(mark);
            Object.Destroy(shooter);
        };
        shooter.Shoot(para);
    }
}
