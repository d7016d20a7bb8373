// Stand-in for the LeanTween plug-in, which can't be had here: rotate, move and moveLocalZ reach their
// target over the duration as frames pass; cancel drops an object's tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LeanTween
{
    class Tween
    {
        public GameObject target;
        public string kind;
        public Vector3 to;
        public float duration, elapsed;
        public Action<float> apply;
    }

    static readonly List<Tween> tweens = new List<Tween>();

    static LeanTween()
    {
        Player.BusyChecks.Add(() => tweens.Count > 0);
        Player.FrameHooks.Add(Update);
    }

    public static void rotate(GameObject gameObject, Vector3 to, float time)
    {
        var from = gameObject.transform.rotation;
        var target = Quaternion.Euler(to);
        Add(gameObject, "rotate", to, time, Quaternion.Angle(from, target) < 0.01f, t => gameObject.transform.rotation = Quaternion.Slerp(from, target, t));
    }

    public static void move(GameObject gameObject, Vector3 to, float time)
    {
        var from = gameObject.transform.position;
        Add(gameObject, "move", to, time, from.Equals(to), t => gameObject.transform.position = Vector3.Lerp(from, to, t));
    }

    public static void moveLocalZ(GameObject gameObject, float to, float time)
    {
        var from = gameObject.transform.localPosition.z;
        Add(gameObject, "moveLocalZ", new Vector3(0, 0, to), time, from == to, t =>
        {
            var position = gameObject.transform.localPosition;
            position.z = from + (to - from) * t;
            gameObject.transform.localPosition = position;
        });
    }

    public static void cancel(GameObject gameObject) => tweens.RemoveAll(t => t.target == gameObject);

    /// <summary>A new tween replaces the object's tween of the same kind, unless both go to the same target.</summary>
    static void Add(GameObject target, string kind, Vector3 to, float duration, bool there, Action<float> apply)
    {
        if (tweens.Exists(t => t.target == target && t.kind == kind && t.to.Equals(to)))
            return;
        tweens.RemoveAll(t => t.target == target && t.kind == kind);
        if (!there)
            tweens.Add(new Tween { target = target, kind = kind, to = to, duration = duration, apply = apply });
    }

    static void Update()
    {
        foreach (var tween in tweens.ToArray())
        {
            if (!tween.target)
            {
                tweens.Remove(tween);
                continue;
            }
            tween.elapsed += Player.deltaTime;
            float t = tween.duration > 0 ? Mathf.Clamp(tween.elapsed / tween.duration, 0, 1) : 1;
            tween.apply(t);
            if (t >= 1)
                tweens.Remove(tween);
        }
    }
}
