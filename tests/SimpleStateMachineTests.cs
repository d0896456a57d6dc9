/*
 * Checks SimpleStateMachine: Update runs only the action of the state last passed to ChangeState,
 * and ChangeState with a key that was never added throws KeyNotFoundException.
 */
using System.Collections.Generic;
using Xunit;

public class SimpleStateMachineTests
{
    [Fact]
    public void UpdateRunsTheCurrentStatesAction()
    {
        var ran = new List<string>();
        var machine = new SimpleStateMachine<string>();
        machine.AddState("a", () => ran.Add("a"));
        machine.AddState("b", () => ran.Add("b"));

        machine.ChangeState("a");
        machine.Update();
        machine.ChangeState("b");
        machine.Update();

        Assert.Equal(new[] { "a", "b" }, ran);
        Assert.Equal("b", machine.CurrentState);
    }

    [Fact]
    public void NothingRunsBeforeTheFirstChangeAndAnUnknownStateThrows()
    {
        var machine = new SimpleStateMachine<string>();
        machine.AddState("a", () => Assert.Fail("ran before ChangeState"));

        // With no current state yet, Update must return without running any action.
        machine.Update();

        Assert.Throws<KeyNotFoundException>(() => machine.ChangeState("x"));
    }
}
