/*
 * Maps each state label to one update callback and runs only the current state's callback on each
 * Update call. AddState registers or overwrites a label, and ChangeState selects one. A callback
 * may change state during Update; the new state's callback runs on the next Update.
 */
using System.Collections.Generic;
using System;

//
// 簡易ステートマシン
//
public sealed class SimpleStateMachine<TState>
{
    // 動作用構造体
    private class StateAction
    {
        public readonly Action OnUpdate;

        public StateAction(Action OnUpdate)
        {
            this.OnUpdate = OnUpdate;
        }
    }

    private readonly Dictionary<TState, StateAction> stateDictionary;
    private StateAction currentState;


    public TState CurrentState { get; private set; }


    public SimpleStateMachine()
    {
        stateDictionary = new Dictionary<TState, StateAction>();
    }


    public void AddState(TState label, Action OnUpdate)
    {
        stateDictionary[label] = new StateAction(OnUpdate);
    }


    public void ChangeState(TState newState)
    {
        // An unregistered label throws KeyNotFoundException and leaves the current state
        // unchanged.
        currentState = stateDictionary[newState];
        CurrentState = newState;
    }


    public void Update()
    {
        if (currentState != null && currentState.OnUpdate != null)
        {
            currentState.OnUpdate();
        }
    }
}
