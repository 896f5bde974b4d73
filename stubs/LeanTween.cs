// Stand-in for the LeanTween tweening library: moves, scales and fades advanced every frame of
// game time with real easing; onComplete is called when a tween is done.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Only three easing curves exist here; LeanTween has many more, such as cubic, elastic and bounce
/// ones.
/// </summary>
public enum LeanTweenType { linear, easeOutQuad, easeInOutQuad }

public class LTDescr {
    public Action onComplete;
    internal GameObject owner;
    internal Func<Vector3> get;
    internal Action<Vector3> set;
    internal Vector3 from, to;
    internal float time, delay, passed;
    internal bool begun;
    internal LeanTweenType ease = LeanTweenType.linear;

    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
}

public static class LeanTween {
    static readonly List<LTDescr> _tweens = new List<LTDescr>();

    public static LTDescr move(GameObject go, Vector3 to, float time) {
        return Add(go, () => go.transform.position, v => go.transform.position = v, to, time);
    }

    public static LTDescr move(RectTransform rt, Vector3 to, float time) {
        return Add(rt.gameObject, () => rt.anchoredPosition, v => rt.anchoredPosition = v, to, time);
    }

    public static LTDescr scale(GameObject go, Vector3 to, float time) {
        return Add(go, () => go.transform.localScale, v => go.transform.localScale = v, to, time);
    }

    public static LTDescr scale(RectTransform rt, Vector3 to, float time) {
        return scale(rt.gameObject, to, time);
    }

    /// <summary>Fades the sprites and UI graphics of the object and its children.</summary>
    public static LTDescr alpha(GameObject go, float to, float time) {
        return Add(go, () => new Vector3(Alpha(go, null), 0, 0), v => Alpha(go, v.x), new Vector3(to, 0, 0), time);
    }

    static float Alpha(GameObject go, float? a) {
        float first = -1;
        foreach (var sr in go.GetComponents<SpriteRenderer>()) {
            if (a.HasValue) { var c = sr.color; c.a = a.Value; sr.color = c; }
            if (first < 0) first = sr.color.a;
        }
        foreach (var g in go.GetComponents<Graphic>()) {
            if (a.HasValue) g.color = new Color(g.color.r, g.color.g, g.color.b, a.Value);
            if (first < 0) first = g.color.a;
        }
        foreach (Transform child in go.transform) {
            float f = Alpha(child.gameObject, a);
            if (first < 0) first = f;
        }
        return first < 0 ? 1f : first;
    }

    static LTDescr Add(GameObject owner, Func<Vector3> get, Action<Vector3> set, Vector3 to, float time) {
        var d = new LTDescr { owner = owner, get = get, set = set, to = to, time = time };
        _tweens.Add(d);
        return d;
    }

    static float Ease(LeanTweenType ease, float k) {
        switch (ease) {
        case LeanTweenType.easeOutQuad:
            return 1 - (1 - k) * (1 - k);
        case LeanTweenType.easeInOutQuad:
            return k < 0.5f ? 2 * k * k : 1 - (-2 * k + 2) * (-2 * k + 2) / 2;
        default:
            return k;
        }
    }

    internal static void Update() {
        foreach (var d in _tweens.ToArray()) {
            if (d.owner == null) {
                _tweens.Remove(d);
                continue;
            }
            d.passed += Time.deltaTime;
            if (d.passed < d.delay) continue;
            if (!d.begun) {
                d.begun = true;
                d.from = d.get();
            }
            float k = d.time <= 0 ? 1 : Mathf.Clamp01((d.passed - d.delay) / d.time);
            d.set(Vector3.Lerp(d.from, d.to, Ease(d.ease, k)));
            if (k < 1) continue;
            _tweens.Remove(d);
            if (d.onComplete != null) d.onComplete();
        }
    }

    internal static void Reset() { _tweens.Clear(); }
}
