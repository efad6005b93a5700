/*
 * Shows one sprite per named state. Awake and every ChangeState first hide all sprites, then
 * ChangeState shows the first entry whose statename matches, and an unknown state leaves every
 * sprite hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class StateParam
{
    public string statename;
    public GameObject sprite;
}

public class StateButton : MonoBehaviour
{
    public List<StateParam> allStates = new List<StateParam>();

    void Awake()
    {
        ResetAll();
    }

    public void ChangeState(string state)
    {
        ResetAll();
        StateParam sp = allStates.Find(x => x.statename == state);
        if (sp != null)
        {
            sp.sprite.SetActive(true);
        }
    }

    void ResetAll()
    {
        foreach (StateParam sp in allStates)
        {
            if (sp.sprite)
            {
                sp.sprite.SetActive(false);
            }
        }
    }
}
