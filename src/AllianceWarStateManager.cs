/*
 * Switches the alliance war panel between state objects, one per event phase. InitData stores the
 * activity data, registers the six phase states and starts a once-per-second check. That check
 * asks the data for its current phase and shows the matching state. Release stops the check and
 * hides the current state. Only one state is shown at a time, and OnStateChangeTo is raised
 * whenever a different one takes over.
 */
using UnityEngine;
using System.Collections.Generic;

public class AllianceWarStateManager : MonoBehaviour
{
    private Dictionary<AllianceWarActivityData.AllianceWarState, AllianceWarBaseState> states = new Dictionary<AllianceWarActivityData.AllianceWarState, AllianceWarBaseState>();
    public AllianceWarBaseState registeringState;
    public AllianceWarBaseState registerFailState;
    public AllianceWarBaseState matchingState;
    public AllianceWarBaseState PreparingState;
    public AllianceWarBaseState openedState;
    public AllianceWarBaseState completedState;

    private AllianceWarBaseState currentState;
    private AllianceWarBaseState nextState;

    private AllianceWarActivityData activityData;

    public System.Action<AllianceWarBaseState> OnStateChangeTo = null;

    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecond;
    }

    private void OnSecond(int time = 0)
    {
        // Every second the phase is recomputed from the stored data, which the states replace via
        // UpdateData after each server reply.
        AllianceWarActivityData.AllianceWarState state = activityData.GetAllianceWarState();
        // Passing requestData true makes a state reached through this timer fetch fresh activity
        // info before drawing. SetState does nothing if the phase hasn't changed.
        SetState(state, true);
    }

    private void InitAllStates()
    {
        // Dictionary.Add throws on a duplicate key, so InitData must not run twice unless Release
        // has cleared the map in between.
        states.Add(AllianceWarActivityData.AllianceWarState.Registering, registeringState);
        states.Add(AllianceWarActivityData.AllianceWarState.RegisterFail, registerFailState);
        states.Add(AllianceWarActivityData.AllianceWarState.Matching, matchingState);
        states.Add(AllianceWarActivityData.AllianceWarState.Preparing, PreparingState);
        states.Add(AllianceWarActivityData.AllianceWarState.Opened, openedState);
        states.Add(AllianceWarActivityData.AllianceWarState.Completed, completedState);
    }

    public void InitData(AllianceWarActivityData data)
    {
        AddEventHandler();
        activityData = data;
        InitAllStates();
    }

    public void UpdateData(AllianceWarActivityData data)
    {
        activityData = data;
    }

    public void SetState(AllianceWarActivityData.AllianceWarState state, bool requestData = false)
    {
        // A phase with no registered state is ignored, and the current state stays shown.
        if(states.ContainsKey(state))
        {
            nextState = states[state];
            if(null != currentState)
            {
                // Re-entering the state already shown does nothing, so the per-second call acts
                // only on real changes.
                if(currentState != nextState)
                {
                    currentState.Hide();
                    currentState = nextState;
                    // Data and manager are handed over before Show, because Show may draw at once
                    // or send a request whose reply goes to the manager.
                    currentState.SetAllianceWarData(activityData);
                    currentState.SetStateManager(this);
                    currentState.Show(requestData);

                    if (OnStateChangeTo != null)
                    {
                        OnStateChangeTo(nextState);
                    }
                }
            }
            else
            {
                // The first state shown has nothing to hide.
                currentState = nextState;
                currentState.SetAllianceWarData(activityData);
                currentState.SetStateManager(this);
                currentState.Show(requestData);

                if (OnStateChangeTo != null)
                {
                    OnStateChangeTo(nextState);
                }
            }
        }
    }

    private void RemoveEventHandler()
    {
        Oscillator.Instance.secondEvent -= OnSecond;
    }

    public void Release()
    {
        RemoveEventHandler();
        // Clearing the map lets a later InitData register the states again.
        states.Clear();

        if(null != currentState)
        {
            currentState.Hide();
            // The dialog is kept for its next opening, which shows its state again.
            currentState = null;
        }
    }
}
