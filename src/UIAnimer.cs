/*
 * Plays time-based animations on groups of UI objects. Register snapshots each object's local
 * position, scale, z rotation and sizeDelta. Animate finds the group that holds a given object,
 * interrupts any animation still running on that same group and starts a coroutine on the
 * MonoBehaviour passed to the constructor. That coroutine calls the supplied function each frame.
 * Each run is tracked by an AnimDescriptor in coruts until it ends or is interrupted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public class UIAnimer
{
    /// <summary>
    /// The function receives the group's RectTransforms, the progress and a refresh flag. The flag
    /// is true only for the first call, at 0, and the last call, at 1.
    /// </summary>
    public delegate void AnimFunc(RectTransform[] g, float b, bool x);
    private MonoBehaviour beh;
    /// <summary>
    /// Keyed by the array given to Register, and the same array reference identifies the group in
    /// Animate.
    /// </summary>
    private Dictionary<GameObject[], AnimData[]> dict = new Dictionary<GameObject[], AnimData[]>();
    private List<AnimDescriptor> coruts = new List<AnimDescriptor>();

    public UIAnimer(MonoBehaviour beh)
    {
        this.beh = beh;
    }
    public void Register(params GameObject[] objs)
    {
        dict.Remove(objs);
        AnimData[] data = new AnimData[objs.Length];
        for (int x = 0; x < data.Length; x++)
        {
            RectTransform rct = objs[x].GetComponent<RectTransform>();
            data[x].pos = rct.localPosition;
            data[x].size = rct.localScale;
            data[x].rotation = rct.localEulerAngles.z;
            data[x].widthHeight = rct.sizeDelta;
        }
        dict.Add(objs, data);
    }
    public void UnRegister(GameObject root)
    {
        GameObject[] fnd = Find(root);
        if (fnd != null) dict.Remove(fnd);
    }
    /// <summary>
    /// Returns the first registered group that contains root, or null if no group does.
    /// </summary>
    private GameObject[] Find(GameObject root)
    {
        foreach (var item in dict.Keys)
        {
            for (int x = 0; x < item.Length; x++)
            {
                if (item[x] == root)
                {
                    return item;
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Any running animation whose group is the same array is stopped first, and its onend receives
    /// true.
    /// </summary>
    public AnimDescriptor Animate(GameObject root, AnimFunc func, float time, Action<bool> onend = null, bool resetpos = true)
    {
        GameObject[] pair = Find(root);
        coruts.Modify((AnimDescriptor x, int y) =>
        {
            if (x.objs == pair)
            {
                x.Interrupt();
            }
        });
        AnimDescriptor desc = new AnimDescriptor(this, pair, onend);
        desc.corut = beh.StartCoroutine(anim(desc, pair, func, time, onend, resetpos));
        return desc;
    }
    private void ResetAnim(GameObject[] objs)
    {
        AnimData[] data = dict[objs];
        for (int x = 0; x < objs.Length; x++)
        {
            AnimData d = data[x];
            RectTransform rct = objs[x].GetComponent<RectTransform>();
            rct.localPosition = d.pos;
            rct.localEulerAngles = new Vector3(0, 0, d.rotation);
            rct.localScale = d.size;
            rct.sizeDelta = d.widthHeight;
        }
    }
    /// <summary>
    /// Waits one frame, then optionally restores the snapshot; this needs root to be in a
    /// registered group. The last progress value inside the loop can pass 1 slightly, since a time
    /// of 2 and a timer of 2.02 give 1.01.
    /// </summary>
    private IEnumerator anim(AnimDescriptor code, GameObject[] objs, AnimFunc func, float time, Action<bool> onend, bool resetpos)
    {
        yield return null;
        if (resetpos) ResetAnim(objs);
        RectTransform[] rects = objs.Select(x => x.GetComponent<RectTransform>()).ToArray();
        float timer = 0;
        func(rects, 0, true);
        while (timer < time)
        {
            timer += Time.deltaTime;
            func(rects, timer / time, false);
            yield return null;
        }
        func(rects, 1, true);
        code.End();
    }
    public struct AnimData
    {
        public Vector3 pos;
        public Vector3 size;
        public Vector2 widthHeight;
        public float rotation;
    }
    public class AnimDescriptor
    {
        public AnimDescriptor(UIAnimer beh, GameObject[] objs, Action<bool> onend)
        {
            this.beh = beh.beh;
            list = beh.coruts;
            this.objs = objs;
            this.onend = onend;
            list.Add(this);
            playing = true;
        }
        public bool IsPlaying => corut != null && playing;

        public MonoBehaviour beh;
        public GameObject[] objs;
        public Coroutine corut;
        private List<AnimDescriptor> list;
        public Action<bool> onend;
        bool playing;
        /// <summary>
        /// End and Interrupt each act once, guarded by the playing flag. End reports false to onend
        /// and Interrupt reports true, and both remove the descriptor from coruts.
        /// </summary>
        public void End()
        {
            if (!playing) return;
            playing = false;
            if (onend != null) onend.Invoke(false);
            corut = null;
            list.Remove(this);
        }
        public void Interrupt()
        {
            if (!playing) return;
            playing = false;
            beh.StopCoroutine(corut);
            if (onend != null) onend.Invoke(true);
            corut = null;
            list.Remove(this);
        }
    }

}
