/*
 * Shows a tier-change effect: SetData puts the old and new tier textures on the first renderer
 * found under each tier object, and Play clears and restarts the particle system along with its
 * children.
 */
using UnityEngine;

public class DKArenaTierUpVFX : MonoBehaviour {
    public ParticleSystem Player;
    public GameObject OldTier;
    public GameObject NewTier;

    public void SetData(string oldTier, string newTier) {
        Renderer oldRender = OldTier.GetComponentsInChildren<Renderer>(true)[0];
        Renderer newRender = NewTier.GetComponentsInChildren<Renderer>(true)[0];

        oldRender.material.mainTexture = AssetManager.Instance.HandyLoad(oldTier) as Texture2D;
        newRender.material.mainTexture = AssetManager.Instance.HandyLoad(newTier) as Texture2D;
    }

    public void Play() {
        Stop();
        Player.Play(true);
    }

    public void Stop() {
        Player.Clear();
        Player.Stop(true);
    }
}
