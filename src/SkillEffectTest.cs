/*
 * Scene test harness: builds an effect whose source and target both use the "fire" asset on event
 * id 10, so a single animation event fires both. It then plays the effect from the source view
 * toward the target and stops it through the same player.
 */
using UnityEngine;
using Vfx;

public class SkillEffectTest : MonoBehaviour
{
    public DragonView source;
    public IVfxTarget target;

    private SkillEffectPlayer _player;

    void Start()
    {
    }

    void Play()
    {
        SkillEffectData data = new SkillEffectData();
        data.animation = "attack";
        data.sourceVfx = "fire";
        data.sourceEventId = 10;
        data.targetVfx = "fire";
        data.targetEventId = 10;

        _player = new SkillEffectPlayer();
        _player.SetData(data);
        _player.Play(source, target);
    }

    void Stop()
    {
        _player.Stop();
    }
}
