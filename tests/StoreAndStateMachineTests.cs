/*
 * Checks the Store key-value component and the ObjectStateMachine state stack. NewStore builds
 * each store on an inactive GameObject, sets persistent, and then activates it, so the flag is
 * already in place when the component's activation callbacks run. The Store tests move data
 * through ToXml and Merge, computed keys made with Define, and PlayerPrefs persistence. The state
 * machine tests use Recorder states that write every callback into the machine's shared list,
 * exposing the order of enter, suspend, resume, exit and trigger calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Fenvaria;
using UnityEngine;
using Xunit;

/// <summary>
/// The Store and the ObjectStateMachine.
/// </summary>
public class StoreAndStateMachineTests : GameTest {
    static Store NewStore(string name, bool persistent = false) {
        var go = new GameObject(name);
        go.SetActive(false);
        var store = go.AddComponent<Store>();
        store.persistent = persistent;
        go.SetActive(true);
        return store;
    }

    [Fact]
    public void TypedValuesRoundTripThroughXmlAndMergeFiresChanged() {
        // The German culture writes decimals with a comma, so the XML round trip must not depend
        // on the current culture; finally restores the previous culture even when an assertion
        // fails.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try {
            var a = NewStore("A");
            var when = new DateTime(2024, 2, 29, 13, 45, 10);
            a.Set("i", 42);
            a.Set("f", 2.5f);
            a.Set("s", "text <&>");
            a.Set("b", true);
            a.Set("d", when);
            a.Set("v2", new Vector2(1.5f, 2));
            // A null string is stored here, but it does not come back through the merge: B ends up
            // without key n.
            a.Set<string>("n", null);
            a.Set("v3", new Vector3(1, 2, 3));
            a.Set("v4", new Vector4(1, 2, 3, 4));
            a.Set("x", new XElement("conf", new XAttribute("k", "v")));

            var b = NewStore("B");
            var changed = new List<string>();
            b.changed += changed.Add;
            // Nine of the ten keys come through the merge, and each raises changed once.
            b.Merge(a.ToXml());
            Assert.Equal(42, b.Get<int>("i"));
            Assert.Equal(2.5f, b.Get<float>("f"));
            Assert.Equal("text <&>", b.Get<string>("s"));
            Assert.True(b.Get<bool>("b"));
            Assert.Equal(when, b.Get<DateTime>("d"));
            Assert.Equal(new Vector2(1.5f, 2), b.Get<Vector2>("v2"));
            Assert.False(b.HasKey("n"));
            Assert.Equal(new Vector3(1, 2, 3), b.Get<Vector3>("v3"));
            Assert.Equal(4f, b.Get<Vector4>("v4").w);
            Assert.Equal("v", b.Get<XElement>("x").Attribute("k").Value);
            Assert.Equal(9, changed.Count);
            // Get with a default returns that default, 7, for an absent key.
            Assert.Equal(7, b.Get("missing", 7));

            // Merging a key that already exists overwrites its value.
            b.Merge("<store><entry key=\"f\" type=\"float\" value=\"0.5\"/></store>");
            Assert.Equal(0.5f, b.Get<float>("f"));
            // Merge copes with an entry without a key, an entry of unknown type and a foreign
            // element; the last two leave no key behind.
            b.Merge("<store><entry type=\"int\" value=\"1\"/><entry key=\"k\" type=\"nosuchtype\" value=\"1\"/><other key=\"o\"/></store>");
            Assert.False(b.HasKey("k"));
            Assert.False(b.HasKey("o"));
            Assert.True(b.Remove("i"));
            Assert.False(b.HasKey("i"));
        } finally {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ComputedValuesRecomputeWhenTheirKeysChange() {
        var s = NewStore("S");
        s.Set("a", 1);
        s.Set("b", 2);
        int computations = 0;
        // sum depends on a and b, given as a comma-separated list, and double depends on sum, so a
        // change to a cascades through both.
        s.Define("sum", "a, b", st => { computations++; return st.Get<int>("a") + st.Get<int>("b"); });
        s.Define("double", "sum", st => st.Get<int>("sum") * 2);
        var changed = new List<string>();
        s.changed += changed.Add;
        // Reading sum twice computes it only once, so the value is cached until one of its keys
        // changes.
        Assert.Equal(3, s.Get<int>("sum"));
        Assert.Equal(3, s.Get<int>("sum"));
        Assert.Equal(1, computations);
        // Setting a raises changed for a, then sum, then double. double then reads (10 + 2) × 2 =
        // 24, and computed keys are left out of the XML.
        s.Set("a", 10);
        Assert.Equal(new[] { "a", "sum", "double" }, changed);
        Assert.Equal(24, s.Get<int>("double"));
        Assert.DoesNotContain("sum", s.ToXml());
    }

    [Fact]
    public void PersistentStoreSavesObfuscatedAndLoadsAgain() {
        // A persistent store saves under its GameObject name as the PlayerPrefs key. The saved
        // string does not hold the key name as plain text, yet the SecurityUtils helper turns it
        // back into exactly the ToXml output.
        var s = NewStore("Saved", true);
        s.Set("credits", 5);
        s.Persist();
        var raw = PlayerPrefs.GetString("Saved");
        Assert.DoesNotContain("credits", raw);
        Assert.Equal(s.ToXml(), SecurityUtils.Unobfuscate(raw));

        // After Engine.Reset, a new persistent store with the same name picks up the saved value
        // when it is activated.
        Engine.Reset();
        var again = NewStore("Saved", true);
        Assert.Equal(5, again.Get<int>("credits"));
        Engine.Quit();
    }

    /// <summary>
    /// Each callback appends to instance, the list shared through the machine, and OnTrigger
    /// returns the handles flag, so a state either claims a trigger or lets it reach the state
    /// below.
    /// </summary>
    class Recorder : ObjectState<List<string>> {
        readonly bool _handles;
        public Recorder(string name, bool handles = false) : base(name) { _handles = handles; }
        public override void OnEnter(object[] args) { instance.Add("enter " + name); }
        public override void OnExit() { instance.Add("exit " + name); }
        public override void OnSuspend(ObjectState<List<string>> next) { instance.Add("suspend " + name); }
        public override void OnResume(ObjectState<List<string>> prev, object retval) { instance.Add("resume " + name + " " + retval); }
        public override bool OnTrigger(string trigger, params object[] args) { instance.Add(name + " " + trigger); return _handles; }
    }

    [Fact]
    public void StateMachineEntersExitsGoesToUnwindsAndTriggersTopDown() {
        var log = new List<string>();
        var m = new ObjectStateMachine<List<string>>(log);
        var a = new Recorder("a", true);
        var b = new Recorder("b");
        // Entering b on top suspends a. A trigger goes first to b, which does not claim it, and
        // then to a, which does, so Trigger returns true.
        m.Enter(a);
        m.Enter(b);
        Assert.Equal(new[] { "enter a", "suspend a", "enter b" }, log);
        log.Clear();
        Assert.True(m.Trigger("t"));
        Assert.Equal(new[] { "b t", "a t" }, log);

        log.Clear();
        // Exiting the top state with a value resumes the state below with that value; a second
        // Exit on b, which is no longer on the stack, leaves a current.
        b.Exit(7);
        Assert.Equal(new[] { "exit b", "resume a 7" }, log);
        b.Exit();
        Assert.Same(a, m.currentState);

        var c = new Recorder("c");
        m.Enter(c);
        log.Clear();
        // GoTo swaps c for d without resuming a in between.
        c.GoTo(new Recorder("d"));
        Assert.Equal(new[] { "exit c", "enter d" }, log);
        log.Clear();
        // Exiting a from lower in the stack first exits d above it, then resumes a with no value
        // (the empty text after resume), and only then exits a.
        a.Exit();
        Assert.Equal(new[] { "exit d", "resume a ", "exit a" }, log);
        Assert.True(m.IsEmpty());
        Assert.False(m.Trigger("t"));

        var g = new Recorder("g");
        m.Enter(g);
        m.Enter(new Recorder("h"));
        log.Clear();
        // GoTo from g, which sits below h, unwinds h first, resumes g, and then replaces g with i.
        g.GoTo(new Recorder("i"));
        Assert.Equal(new[] { "exit h", "resume g ", "exit g", "enter i" }, log);
        m.Exit();

        // With a plain ObjectState below e, Trigger returns true even though e itself does not
        // claim the trigger.
        m.Enter(new ObjectState<List<string>>());
        m.Enter(new Recorder("e"));
        Assert.True(m.Trigger("blocked by the base state"));
    }
}
