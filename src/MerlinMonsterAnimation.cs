/*
 * Gives a spawned monster a simple idle loop. Awake finds an Animation on the object or its
 * children, fetches the Standby and Idle clips and starts the coroutine. The coroutine plays
 * Standby, then repeatedly waits 5 to 10 seconds, cross-fades to Idle for that clip's length and
 * fades back to Standby, stopping once the Animation or either clip is missing.
 */
using UnityEngine;
using System.Collections;

public class MerlinMonsterAnimation : MonoBehaviour {
    private Animation _animation;
    private AnimationClip _standbyClip;
    private AnimationClip _idleClip;
    private float _timeMin = 5f;
    private float _timeMax = 10f;

    protected void Awake()
    {
        _animation = GetComponentInChildren<Animation>();        
        _standbyClip = _animation.GetClip("Standby");
        _idleClip = _animation.GetClip("Idle");
        
        StartCoroutine(MonsterAnimationCoroutine());
    }

    protected IEnumerator MonsterAnimationCoroutine()
    {
        if (_animation && _standbyClip)
        {
            _animation.Play(_standbyClip.name);
        }

        while (_animation && _standbyClip && _idleClip)
        {
            yield return new WaitForSeconds(Random.Range(_timeMin, _timeMax));

            var animationLength = _idleClip.length;

            _animation.CrossFade(_idleClip.name);
            
            yield return new WaitForSeconds(animationLength);
            
            _animation.CrossFade(_standbyClip.name);
        }
    }
}
