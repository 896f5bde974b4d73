/*
 * Drives procedures and Anim tweens by stepping the engine in 0.1-second frames through Frames; a
 * ProcedureManager object is created in the constructor before each test. The tests build
 * sequences, groups and launched procedures, then check the order in which their actions write to
 * a log. Target supplies plain fields and a property that the Anim classes tween by member name.
 * Answer finishes with a fixed result, which may be null, to feed sequences that return results.
 */
using System.Collections.Generic;
using Fenvaria;
using UnityEngine;
using Xunit;

/// <summary>
/// Procedures run by the ProcedureManager, and the Anim tweens with easing.
/// </summary>
public class ProcedureTests : GameTest {
    public ProcedureTests() {
        new GameObject("ProcedureManager").AddComponent<ProcedureManager>();
    }

    /// <summary>
    /// Runs one 0.1-second engine frame for each 0.1 step while the accumulated time is below
    /// seconds, so Frames(1) is about ten frames.
    /// </summary>
    static void Frames(float seconds) {
        for (float t = 0; t < seconds; t += 0.1f) Engine.Frame(0.1f);
    }

    class Target {
        public float value;
        public float angle { get; set; }
        public Color color;
        public Vector2 v2;
        public Vector3 v3;
        public Quaternion q = Quaternion.identity;
        public string said;
        public void Say(string s) { said = s; }
    }

    class Answer : ProcedureWithResult<string> {
        readonly string _answer;
        public Answer(string answer) { _answer = answer; }
        public override void OnStart() { Finish(_answer); }
    }

    [Fact]
    public void SequenceGroupWaitDelayActionInvokeLaunchAndDelegate() {
        var log = new List<string>();
        var target = new Target();
        ProcedureDelegate held = null;
        var seq = new ProcedureSequence(
            new ProcedureAction(() => log.Add("first")),
            new ProcedureWaitForSeconds(1),
            new ProcedureAction<string>(log.Add, "after a second"),
            new ProcedureInvokeMethod(target, "Say", new object[] { "hi" }),
            new ProcedureDelegate(p => { held = p; log.Add("held"); }),
            new ProcedureAction(() => log.Add("released")));
        // The group runs seq alongside an action added with a delay of 2, and it reports finished
        // only once both are done.
        var group = new ProcedureGroup(seq);
        group.Add(2, new ProcedureAction(() => log.Add("delayed in group")));
        bool finished = false;
        group.finished += p => finished = true;
        group.Start();
        ProcedureUtils.Delay(0.5f, () => log.Add("delay"));
        new ProcedureLaunch(new ProcedureAction(() => log.Add("launched"))).Start();

        // At 0.3 s only the immediate entries exist. By 1.3 s the 0.5 s Delay, the one-second wait
        // and the delegate have run, and the sequence stalls at the delegate until held.Finish is
        // called. released then comes right away, ahead of the group's action delayed to 2 s.
        Frames(0.3f);
        Assert.Equal(new[] { "first", "launched" }, log);
        Frames(1);
        Assert.Equal(new[] { "first", "launched", "delay", "after a second", "held" }, log);
        Assert.Equal("hi", target.said);
        held.Finish();
        Frames(1.5f);
        Assert.Equal("released", log[5]);
        Assert.Equal("delayed in group", log[6]);
        Assert.True(finished);
    }

    [Fact]
    public void FirstNotNullResultStopsAtTheFirstAnswer() {
        // The null result of the first Answer is skipped, and the first non-null answer ends the
        // sequence; with no children, the sequence still finishes, with a null result.
        var seq = new ProcedureSequenceReturnFirstNotNullResult<string>();
        seq.Add(new Answer(null));
        seq.Add(new Answer("second"));
        seq.Add(new Answer("third"));
        string result = "none";
        seq.finishedWithResult += r => result = r;
        seq.Start();
        Frames(0.5f);
        Assert.Equal("second", result);

        var empty = new ProcedureSequenceReturnFirstNotNullResult<string>();
        empty.Start();
        Frames(0.2f);
        Assert.True(empty.IsFinished());
        Assert.Null(empty.result);
    }

    [Fact]
    public void AnimsTweenTheirMembersWithEasingAndFinishAtTheEnd() {
        var t = new Target();
        var lin = new AnimFloat(t, "value", 0, 10, 1);
        // The linear tween from 0 to 10 gives 5 at half of one second, and a time past the
        // duration clamps to the end value.
        Assert.Equal(5f, lin.Eval(0.5f), 4);
        Assert.Equal(10f, lin.Eval(2f));
        // AnimAngle takes the short way round: from 350 to 10 it passes through 0 (mod 360) at
        // half time rather than 180.
        Assert.Equal(0f, new AnimAngle(t, "angle", 350, 10, 1).Eval(0.5f) % 360, 3);
        Assert.Equal(0.5f, new AnimColor(t, "color", new Color(0, 0, 0), Color.white, 1).Eval(0.5f).g, 4);
        Assert.Equal(new Vector2(2, 1), new AnimVector2(t, "v2", Vector2.zero, new Vector2(4, 2), 1).Eval(0.5f));
        Assert.Equal(new Vector3(2, 1, 3), new AnimVector3(t, "v3", Vector3.zero, new Vector3(4, 2, 6), 1).Eval(0.5f));
        // Halfway to a 90-degree turn about y is a 45-degree turn, and the result stays unit
        // length.
        var half = new AnimQuaternion(t, "q", Quaternion.identity, Quaternion.AngleAxis(90, Vector3.up), 1).Eval(0.5f);
        Assert.Equal(Quaternion.AngleAxis(45, Vector3.up).y, half.y, 4);
        Assert.Equal(1f, half.x * half.x + half.y * half.y + half.z * half.z + half.w * half.w, 4);

        var run = new AnimFloat(t, "value", 0, 10, 1);
        run.Start();
        // After about 0.6 s the value is near the middle; after another 0.6 s it is exactly 10 and
        // the anim reports finished.
        Frames(0.6f);
        Assert.InRange(t.value, 4f, 6f);
        Assert.False(run.IsFinished());
        Frames(0.6f);
        Assert.Equal(10f, t.value);
        Assert.True(run.IsFinished());
        // Called with 0.5, this tween has assigned 33 to angle once 0.8 s have passed.
        new AnimSetValue<float>(t, "angle", 33f, 0.5f).Start();
        Frames(0.8f);
        Assert.Equal(33f, t.angle);
    }
}
