using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays key-framed offsets of position, scale and rotation on registered transforms. Keys are
/// offsets from the pose the transform had when registered; the easing of a key shapes the way to
/// the next key.
/// </summary>
public class KeyAnimer
{
    public static readonly Func<float, float> Linear = t => t;
    /// <summary>
    /// Slow at both ends, fastest in the middle: the speed rises and falls like a hill.
    /// </summary>
    public static readonly Func<float, float> Hill = t => t * t * (3 - 2 * t);
    /// <summary>
    /// Fast at the start, easing into the next key.
    /// </summary>
    public static readonly Func<float, float> Ease = t => 1 - (1 - t) * (1 - t);

    public struct AnimationKey
    {
        public Vector3 pos, scale, euler;
        public float time;
        public Func<float, float> easing;

        public AnimationKey(Vector3 pos, Vector3 scale, Vector3 euler, float time, Func<float, float> easing = null)
        {
            this.pos = pos;
            this.scale = scale;
            this.euler = euler;
            this.time = time;
            this.easing = easing ?? Linear;
        }
    }

    class Track
    {
        public Transform target;
        public AnimationKey[] keys;
        public bool loop;
        public Vector3 pos, scale, euler;
    }

    List<Track> tracks = new List<Track>();

    /// <summary>
    /// Keys must be sorted by time; a looped track starts over after the last key's time.
    /// </summary>
    public void Register(Transform target, AnimationKey[] keys, bool loop)
    {
        tracks.Add(new Track { target = target, keys = keys, loop = loop,
            pos = target.localPosition, scale = target.localScale, euler = target.localEulerAngles });
    }

    /// <summary>
    /// Sets every track to its pose at the given time.
    /// </summary>
    public void Animate(float time)
    {
        foreach (var tr in tracks)
        {
            var keys = tr.keys;
            float end = keys[keys.Length - 1].time;
            float t = tr.loop && end > 0 ? Mathf.Repeat(time, end) : Mathf.Min(time, end);
            int i = 0;
            while (i < keys.Length - 2 && t >= keys[i + 1].time) i++;
            AnimationKey a = keys[i], b = keys[Mathf.Min(i + 1, keys.Length - 1)];
            float p = b.time > a.time ? a.easing(Mathf.Clamp01((t - a.time) / (b.time - a.time))) : 1;
            tr.target.localPosition = tr.pos + Vector3.Lerp(a.pos, b.pos, p);
            tr.target.localScale = tr.scale + Vector3.Lerp(a.scale, b.scale, p);
            tr.target.localEulerAngles = tr.euler + Vector3.Lerp(a.euler, b.euler, p);
        }
    }
}
