/*
 * Holds glow sprites and alpha bounds set in the Inspector; the GlowWindow coroutine ends as soon
 * as it runs.
 */
using UnityEngine;
using System.Collections;

public class StrongholdWindowGlows : MonoBehaviour 
{
    public UISprite[] mGlows;
    public float minAlpha = 0.01f;
    public float randomMinAlpha = 0.15f;
    public float randomMaxAlpha = 0.3f;

    void Start () 
    {
	}
    
    private IEnumerator GlowWindow(UISprite glowSprite)
    {
        yield break;
    }
}
