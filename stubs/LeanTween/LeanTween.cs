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
        public float duration, elapsed;
        public int frame;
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
        Add(gameObject, "rotate", time, Quaternion.Angle(from, target) < 0.01f, t => gameObject.transform.rotation = Quaternion.Slerp(from, target, t));
    }

    public static void move(GameObject gameObject, Vector3 to, float time)
    {
        var from = gameObject.transform.position;
        Add(gameObject, "move", time, from.Equals(to), t => gameObject.transform.position = Vector3.Lerp(from, to, t));
    }

    public static void moveLocalZ(GameObject gameObject, float to, float time)
    {
        var from = gameObject.transform.localPosition.z;
        Add(gameObject, "moveLocalZ", time, from == to, t =>
        {
            var position = gameObject.transform.localPosition;
            position.z = from + (to - from) * t;
            gameObject.transform.localPosition = position;
        });
    }

    public static void cancel(GameObject gameObject) => tweens.RemoveAll(t => t.target == gameObject);

    /// <summary>
    /// The last tween of a kind asked for in a frame replaces those asked earlier in that frame; one
    /// running from an earlier frame is kept, and a newer one dropped.
    /// </summary>
    static void Add(GameObject target, string kind, float duration, bool there, Action<float> apply)
    {
        var running = tweens.Find(t => t.target == target && t.kind == kind);
        if (running != null && running.frame != Player.frameCount)
            return;
        tweens.Remove(running);
        if (!there)
            tweens.Add(new Tween { target = target, kind = kind, duration = duration, apply = apply, frame = Player.frameCount });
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
