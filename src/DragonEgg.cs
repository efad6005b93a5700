using System.Collections;
using UnityEngine;

/// <summary>
/// The dragon egg in the dragon lair before hatching: stepnum stages (one object each in states,
/// shown one at a time) that follow the hatch job, and an effect removed with the egg.
/// </summary>
public class DragonEgg : MonoBehaviour
{
    public GameObject[] states;
    public GameObject effect;
    public int stepnum = 4;
    public float stepDelay = 0.2f;

    /// <summary>
    /// Shows the stage reached by the running hatch job: the share of time passed out of stepnum.
    /// </summary>
    public void UpdateStates(int leftTime, int totalTime)
    {
        int stage = stepnum;
        if (totalTime > 0)
        {
            stage = Mathf.Clamp((totalTime - leftTime) * stepnum / totalTime, 0, stepnum);
        }
        ShowState(stage);
    }

    /// <summary>
    /// Plays the stages from..to one after another.
    /// </summary>
    public IEnumerator PlayState(int from, int to)
    {
        for (int i = from; i <= to; i++)
        {
            ShowState(i);
            yield return new WaitForSeconds(stepDelay);
        }
    }

    public void DisposeEffect()
    {
        if (effect != null)
        {
            Destroy(effect);
            effect = null;
        }
    }

    void ShowState(int stage)
    {
        if (states == null)
        {
            return;
        }
        int shown = Mathf.Clamp(stage, 0, states.Length - 1);
        for (int i = 0; i < states.Length; i++)
        {
            if (states[i] != null)
            {
                states[i].SetActive(i == shown);
            }
        }
    }
}
