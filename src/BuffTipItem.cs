/*
 * Shows a buff tip with an icon and a name that fades in, stays on screen, fades out and then
 * hides itself. Play fills in the content and restarts AnimationCoroutine, which drives the panel
 * alpha through tweens and timed waits.
 */
using UnityEngine;
using System.Collections;

public class BuffTipItem : MonoBehaviour
{
    [SerializeField]
    private UIPanel _panelRoot;
    [SerializeField]
    private UITexture _textureBuffIcon;
    [SerializeField]
    private UILabel _labelBuffName;
    [SerializeField]
    private UITable _tableContainer;

    [SerializeField]
    private float _fadeInTime = 0.5f;
    [SerializeField]
    private float _fadeOutTime = 0.5f;
    [SerializeField]
    private float _showTime = 1f;

    public void Play(string iconPath, string buffName)
    {
        BuilderFactory.Instance.HandyBuild(_textureBuffIcon, iconPath, null);
        _labelBuffName.text = buffName;

        _tableContainer.repositionNow = true;
        _tableContainer.Reposition();

        // Stopping the earlier run keeps a previous coroutine from hiding the tip partway through
        // this new showing.
        StopAllCoroutines();
        // The object is activated first because Unity cannot start a coroutine on an inactive
        // GameObject.
        gameObject.SetActive(true);
        StartCoroutine(AnimationCoroutine());
    }

    IEnumerator AnimationCoroutine()
    {
        gameObject.SetActive(true);
        _panelRoot.alpha = 0;
        TweenAlpha.Begin(_panelRoot.gameObject, _fadeInTime, 1, 0);

        // With the default values the fade-out starts 1.5 s after Play and the object hides at 2
        // s.
        yield return new WaitForSeconds(_fadeInTime + _showTime);
        TweenAlpha.Begin(_panelRoot.gameObject, _fadeOutTime, 0, 0);

        yield return new WaitForSeconds(_fadeOutTime);
        gameObject.SetActive(false);
    }
	
}
