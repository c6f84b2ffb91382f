// Stand-in of the LeanTween tweening library: a small tween engine driven by the engine
// stand-in's frames. The tweens and delayed calls the game starts change their values over time,
// ease, loop back and forth, and call back when done.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tweens live in one static list that the host's frame event advances and its reset event empties,
/// and a finished tween is dropped before its onComplete runs. This enum offers just these five
/// curves, where LeanTween's own LeanTweenType has many more.
/// </summary>
public enum LeanTweenType { linear, easeInCubic, easeOutCubic, easeInOutCubic, easeInBack }

public class LTDescr
{
    internal GameObject target;
    internal float time, passed;
    internal Vector3 from, to;
    internal Action<Vector3> apply;
    internal Action onComplete;
    internal LeanTweenType ease = LeanTweenType.linear;
    /// <summary>Legs still to run after the current one; -1 runs for ever.</summary>
    internal int loops;
    internal bool pingPong;

    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }

    public LTDescr setLoopPingPong() { pingPong = true; if (loops == 0) loops = -1; return this; }

    /// <summary>There and back counts as two legs.</summary>
    public LTDescr setLoopPingPong(int legs) { pingPong = true; loops = legs - 1; return this; }

    /// <summary>-1 repeats for ever.</summary>
    public LTDescr setRepeat(int repeat) { loops = repeat < 0 ? -1 : repeat - 1; return this; }

    internal float Eased(float t)
    {
        switch (ease)
        {
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
            case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 3) / 2;
            case LeanTweenType.easeInBack: return t * t * (2.70158f * t - 1.70158f);
            default: return t;
        }
    }
}

public static class LeanTween
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();

    static LeanTween()
    {
        Host.OnFrame += Update;
        Host.OnReset += tweens.Clear;
    }

    private static LTDescr Add(GameObject target, Vector3 from, Vector3 to, float time, Action<Vector3> apply)
    {
        var tween = new LTDescr { target = target, from = from, to = to, time = time, apply = apply };
        tweens.Add(tween);
        return tween;
    }

    private static void Update()
    {
        foreach (var tween in tweens.ToArray())
        {
            if (!tweens.Contains(tween)) continue;
            if (!(tween.target is null) && tween.target == null) { tweens.Remove(tween); continue; }
            tween.passed += Time.deltaTime;
            float t = tween.time <= 0 ? 1 : Mathf.Clamp01(tween.passed / tween.time);
            tween.apply?.Invoke(Vector3.Lerp(tween.from, tween.to, tween.Eased(t)));
            if (t < 1) continue;
            if (tween.loops != 0)
            {
                if (tween.loops > 0) tween.loops--;
                tween.passed = 0;
                if (tween.pingPong) { var from = tween.from; tween.from = tween.to; tween.to = from; }
                continue;
            }
            tweens.Remove(tween);
            tween.onComplete?.Invoke();
        }
    }

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Add(null, Vector3.zero, Vector3.zero, delayTime, null).setOnComplete(callback);
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, t.position, to, time, v => t.position = v);
    }

    public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
    {
        return Add(rectTransform.gameObject, rectTransform.anchoredPosition3D, to, time, v => rectTransform.anchoredPosition3D = v);
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, new Vector3(t.localPosition.x, 0), new Vector3(to, 0), time, v => t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z));
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, new Vector3(0, t.localPosition.y), new Vector3(0, to), time, v => t.localPosition = new Vector3(t.localPosition.x, v.y, t.localPosition.z));
    }

    /// <summary>Turns each Euler angle the short way round to the target.</summary>
    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        Vector3 from = t.eulerAngles;
        to = new Vector3(Closest(from.x, to.x), Closest(from.y, to.y), Closest(from.z, to.z));
        return Add(gameObject, from, to, time, v => t.eulerAngles = v);
    }

    private static float Closest(float from, float to)
    {
        while (to - from > 180) to -= 360;
        while (from - to > 180) to += 360;
        return to;
    }

    /// <summary>Turns by <paramref name="add"/> degrees about the axis in local space.</summary>
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        var t = gameObject.transform;
        float done = 0;
        return Add(gameObject, Vector3.zero, new Vector3(add, 0), time, v =>
        {
            t.localRotation = t.localRotation * Quaternion.AngleAxis(v.x - done, axis);
            done = v.x;
        });
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var t = gameObject.transform;
        return Add(gameObject, t.localScale, to, time, v => t.localScale = v);
    }

    public static LTDescr scale(RectTransform rectTransform, Vector3 to, float time) { return scale(rectTransform.gameObject, to, time); }

    public static LTDescr alpha(RectTransform rectTransform, float to, float time) { return Fade(rectTransform.GetComponent<Graphic>(), to, time); }

    public static LTDescr textAlpha(RectTransform rectTransform, float to, float time) { return Fade(rectTransform.GetComponent<Text>(), to, time); }

    private static LTDescr Fade(Graphic graphic, float to, float time)
    {
        return Add(graphic.gameObject, new Vector3(graphic.color.a, 0), new Vector3(to, 0), time, v =>
        {
            var c = graphic.color;
            graphic.color = new Color(c.r, c.g, c.b, v.x);
        });
    }

    public static bool isTweening(GameObject gameObject) { return tweens.Any(t => t.target == gameObject); }

    public static void cancel(GameObject gameObject) { tweens.RemoveAll(t => t.target == gameObject); }

    public static void cancelAll() { tweens.Clear(); }
}
