// The host's part of the engine: runs frames, takes the commands of a user (click, type, tap,
// key, wait, show, quit) and prints the screen. Tests drive the game through the same class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the shared Engine one frame at a time over the scene built in the constructor. Run, Click
/// and Wait all advance time through Frame, so every command that changes state lets one or more
/// frames pass before it returns.
/// </summary>
public class Host {
    /// <summary>
    /// One frame is 1/30 s. In real time the sleep truncates 33.3 ms to 33 ms.
    /// </summary>
    public const float FrameSeconds = 1f / 30f;
    public readonly Scene scene;

    /// <summary>Whether frames keep pace with real time (off in tests that wait for nothing outside).</summary>
    public bool realTime = true;

    public Host() {
        scene = Scene.Build();
    }

    public void Frame() {
        Engine.Frame(FrameSeconds);
        if (realTime) Thread.Sleep((int)(FrameSeconds * 1000));
    }

    public void Wait(float seconds) {
        // Runs about seconds × 30 frames, so 1 second is about 30 frames. Zero or a negative value
        // runs none, and a quit during a frame stops the loop at once.
        for (float t = 0; t < seconds && !Engine.hasQuit; t += FrameSeconds) Frame();
    }

    /// <summary>Runs one command line; false once the program has quit.</summary>
    public bool Run(string line) {
        line = line.Trim();
        int sp = line.IndexOf(' ');
        // Splits at the first space only: "click  RemoveAds " gives cmd "click" and arg
        // "RemoveAds", and any inner spaces stay in the argument.
        string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? string.Empty : line.Substring(sp + 1).Trim();
        KeyCode key;
        float seconds;
        switch (cmd) {
        // A blank line does nothing, but it still reports whether the program is running.
        case "":
            break;
        case "click":
            if (!Click(arg)) Console.WriteLine("no active, interactable button " + arg);
            break;
        case "type":
            var field = First<InputField>();
            if (field == null) {
                Console.WriteLine("no active input field");
                break;
            }
            // Sets the whole text at once on the first active field, then runs a frame so the game
            // can react.
            field.text = arg;
            Frame();
            break;
        case "tap":
            // Button 0 is the primary button; the frame after it lets the press be read.
            Engine.PressMouseButton(0);
            Frame();
            break;
        case "key":
            // The match ignores case, so "escape" is KeyCode.Escape; a number such as "27" also
            // parses, as the key with that value.
            if (!Enum.TryParse(arg, true, out key)) {
                Console.WriteLine("unknown key " + arg);
                break;
            }
            Engine.PressKey(key);
            Frame();
            break;
        case "wait":
            // Invariant culture, so "0.5" always means half a second. An unreadable number is
            // ignored without a message.
            if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) Wait(seconds);
            break;
        case "show":
            Console.Write(Show());
            break;
        case "quit":
            Engine.Quit();
            break;
        default:
            Console.WriteLine("unknown command " + cmd + " (click, type, tap, key, wait, show, quit)");
            break;
        }
        // Returns false after a quit, whether it came from the quit command or from the game
        // during a frame.
        return !Engine.hasQuit;
    }

    /// <summary>
    /// Walks depth-first, yielding an object's own components before its children's. An inactive
    /// object ends the walk for its whole subtree.
    /// </summary>
    IEnumerable<T> Active<T>(GameObject go) {
        if (!go.activeInHierarchy) yield break;
        foreach (var c in go.GetComponents<T>()) yield return c;
        foreach (Transform child in go.transform) {
            foreach (var c in Active<T>(child.gameObject)) yield return c;
        }
    }

    T First<T>() where T : class {
        foreach (var c in Active<T>(scene.canvas)) return c;
        return null;
    }

    /// <summary>The active, interactable button of that name.</summary>
    public Button Button(string name) {
        // Names can repeat, such as Back on four pages. Only active objects are walked, so the
        // copy on the visible page is the one found.
        foreach (var b in Active<Button>(scene.canvas)) {
            if (b.name == name && b.interactable) return b;
        }
        return null;
    }

    public bool Click(string name) {
        var b = Button(name);
        if (b == null) return false;
        // Invokes the listeners directly, without pointer input, then lets one frame pass.
        b.onClick.Invoke();
        Frame();
        return true;
    }

    /// <summary>The screen: active pages and layers, the background, buttons with their state, labels, toggles, fields, and the run.</summary>
    public string Show() {
        var sb = new StringBuilder("--- screen ---\n");
        var shown = new List<string>();
        // Pages are judged by their own active flag and listed first, then the canvas layers.
        // MenuLayer is skipped because its pages are already listed.
        foreach (Transform page in scene.pages.transform) {
            if (page.gameObject.activeSelf) shown.Add(page.name);
        }
        foreach (Transform layer in scene.canvas.transform) {
            if (layer.gameObject.activeSelf && layer.name != "MenuLayer") shown.Add(layer.name);
        }
        sb.Append("pages: ").Append(string.Join(", ", shown)).Append('\n');
        sb.Append("background: ").Append(Camera.main.backgroundColor).Append('\n');
        foreach (var c in Active<Component>(scene.canvas)) {
            var b = c as Button;
            // A Toggle on the button's object makes the line show on or off.
            var toggle = c.GetComponent<Toggle>();
            if (b != null) {
                sb.Append("  [").Append(b.name).Append(']');
                if (toggle != null) sb.Append(toggle.isOn ? " on" : " off");
                if (!b.interactable) sb.Append(" (disabled)");
                sb.Append('\n');
            }
            else if (c is Text) {
                sb.Append("  ").Append(c.name).Append(": ").Append(((Text)c).text).Append('\n');
            }
            else if (c is InputField) {
                sb.Append("  ").Append(c.name).Append(": \"").Append(((InputField)c).text).Append("\"\n");
            }
        }
        var main = scene.main;
        // The run line appears only while the gameplay or game over page is up.
        if (main.gameplayPage.gameObject.activeSelf || main.gameoverPage.gameObject.activeSelf) {
            var at = main.player.transform.position;
            // Finds the track part heading the player's way that contains the player. A hidden
            // player gives no part, and then the turn distance is left out.
            var part = main.player.gameObject.activeSelf ? main.track.parts.Find(p => p.direction == main.player.transform.forward && p.Contains(at)) : null;
            // The distance to the turn is the part's end minus the position, projected on the
            // part's direction: an end 12 m ahead and 3 m to the side gives 12.0.
            sb.AppendFormat(CultureInfo.InvariantCulture, "run: meters {0:F0}, score {1}, hellometer {2:F1}{3}, credits {4}{5}\n",
                main.player.meters, main.player.score, main.hellometer.fillAmount, main.player.isKingOfHell ? ", King of Hell" : "", main.credits,
                part == null ? "" : string.Format(CultureInfo.InvariantCulture, ", next turn in {0:F1} m", Vector3.Dot(part.end - at, part.direction)));
        }
        return sb.ToString();
    }
}
