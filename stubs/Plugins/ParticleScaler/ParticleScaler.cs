// Replacement for the "Particle Scaler" asset component: scales an effect by particleScale. When the
// scale changes it resizes the effect's particle systems by the ratio of the new scale to the last one
// and, with alsoScaleGameobject, the object's own local scale too.
using UnityEngine;

public class ParticleScaler : MonoBehaviour
{
    public float particleScale = 1f;
    public bool alsoScaleGameobject = true;

    private float _appliedScale = 1f;

    private void Update()
    {
        if (particleScale == _appliedScale || _appliedScale == 0f)
        {
            return;
        }
        float ratio = particleScale / _appliedScale;
        foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
        {
            system.startSize *= ratio;
            system.startSpeed *= ratio;
        }
        if (alsoScaleGameobject)
        {
            transform.localScale *= ratio;
        }
        _appliedScale = particleScale;
    }
}
