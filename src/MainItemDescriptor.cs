/*
 * Shows a hint panel listing actions with key icons for one item, plus a separate lower hint
 * strip. SetLabel fills the panel's rows from an item's codes and from any registered additional
 * codes whose condition accepts that item, then animates descr_pivot open. HideLabel animates the
 * panel closed and fades the cursor to the default type. The item passed to SetLabel owns the
 * panel until it hides it, and calls from other items are refused meanwhile. Lower entries are
 * stored by id; UpdateLowerLabel rebuilds their rows and sets a flag that the next FixedUpdate
 * turns into a scale-in or scale-out animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;

public class MainItemDescriptor : MonoBehaviour
{
    public AnimationCurve fade;
    public RectTransform descr_pivot;
    public CursorFade cursor;
    /// <summary>
    /// Icons by key. SetIco disables the image for keys with no entry here, while GetIco throws for
    /// them.
    /// </summary>
    private Dictionary<KeyCode, Sprite> kp = new Dictionary<KeyCode, Sprite>();
    private UIAnimer animer;
    private bool inited = false;
    private float stheight;
    private float stepheight;
    private Coroutine corut;

    private ItemDescriptor currentItem;
    /// <summary>
    /// Arguments of the last successful SetLabel, kept so UpdateLabel can rebuild the same panel.
    /// </summary>
    private Tuple<CursorType, ItemDescriptor.Code[], ItemDescriptor> currentdata;
    private Dictionary<int, Tuple<System.Func<GameObject, bool>, ItemDescriptor.Code[]>> additcodes = new Dictionary<int, Tuple<System.Func<GameObject, bool>, ItemDescriptor.Code[]>>();

    public RectTransform lowerholder;
    private SingleCoroutine lowerfader;
    private Dictionary<int, ItemDescriptor.Code> lowercodes = new Dictionary<int, ItemDescriptor.Code>();
    /// <summary>
    /// Set by UpdateLowerLabel and cleared by the next FixedUpdate, so several updates before one
    /// fixed step start only one animation.
    /// </summary>
    private bool update = false;
    public Sprite GetIco(KeyCode code)
    {
        return kp[code];
    }
    public void SetIco(KeyCode code,Image imag)
    {
        imag.enabled = true;
        if (kp.ContainsKey(code))
        {
            imag.sprite = kp[code];
        }
        else imag.enabled = false;
    }
    /// <summary>
    /// Places the key icon from half the grid cell width minus the text's preferred width. For
    /// example, a cell 200 wide gives 100 and text 60 wide gives an offset of 40, so an icon 20
    /// wide lands at x = -40 + 10 + 3 = -27.
    /// </summary>
    public void SetOffset(RectTransform rect,Text tx)
    {
        float size = descr_pivot.GetChild(0).GetComponent<GridLayoutGroup>().cellSize.x / 2;
        float txtsize = tx.preferredWidth;
        float offset = size - txtsize;
        rect.anchoredPosition = new Vector2(-offset+rect.sizeDelta.x/2+3, rect.anchoredPosition.y);
    }
    void Awake()
    {
        // SetLabel and UpdateLowerLabel return early until Awake has run.
        animer = new UIAnimer(this);
        inited = true;
        stepheight = descr_pivot.GetChild(0).GetComponent<GridLayoutGroup>().cellSize.y;
        lowerfader = new SingleCoroutine(this);
        animer.Register(lowerholder.gameObject);
        kp.Add(KeyCode.Mouse0, Resources.Load<Sprite>("Icons/LeftMouse"));
        kp.Add(KeyCode.Mouse1, Resources.Load<Sprite>("Icons/RightMouse"));
        kp.Add(KeyCode.Mouse2, Resources.Load<Sprite>("Icons/MiddleMouse"));
        kp.Add(KeyCode.E, Resources.Load<Sprite>("Icons/E"));
        kp.Add(KeyCode.R, Resources.Load<Sprite>("Icons/R"));
        kp.Add(KeyCode.V, Resources.Load<Sprite>("Icons/V"));
        kp.Add(KeyCode.Q, Resources.Load<Sprite>("Icons/Q"));
        kp.Add(KeyCode.Z, Resources.Load<Sprite>("Icons/Z"));
        kp.Add(KeyCode.M, Resources.Load<Sprite>("Icons/M"));
        kp.Add(KeyCode.X, Resources.Load<Sprite>("Icons/X"));
        kp.Add(KeyCode.K, Resources.Load<Sprite>("Icons/K"));
        kp.Add(KeyCode.L, Resources.Load<Sprite>("Icons/L"));
        kp.Add(KeyCode.F, Resources.Load<Sprite>("Icons/F"));
        kp.Add(KeyCode.N, Resources.Load<Sprite>("Icons/N"));
        kp.Add(KeyCode.G, Resources.Load<Sprite>("Icons/G"));
        kp.Add(KeyCode.P, Resources.Load<Sprite>("Icons/P"));
        kp.Add(KeyCode.Return, Resources.Load<Sprite>("Icons/enter"));
        kp.Add(KeyCode.LeftShift, Resources.Load<Sprite>("Icons/LShift"));
        kp.Add(KeyCode.Tab, Resources.Load<Sprite>("Icons/tab"));
    }
    #region AdditCodes
    public void SetAdditionalText(int id, ItemDescriptor.Code[] addcodes, System.Func<GameObject,bool> condition)
    {
        // Removing first lets the same id replace its earlier entry instead of making Add throw.
        additcodes.Remove(id);
        additcodes.Add(id, new Tuple<System.Func<GameObject,bool>,ItemDescriptor.Code[]>(condition, addcodes));
    }
    public void ClearAdditionalText(int id)
    {
        additcodes.Remove(id);
    }
    #endregion
    #region Setters
    public bool HideLabel(ItemDescriptor client)
    {
        // Refused while another item owns the panel; when no item owns it, any caller may close
        // it.
        if (currentItem != null && client != currentItem) return false;
        currentdata = null;
        currentItem = null;
        if (corut != null)
        {
            StopCoroutine(corut);
            corut = null;
        }
        // Closes from the height set by the last SetLabel; the running animation is stopped first
        // so two coroutines do not drive the height.
        corut = StartCoroutine(AnimatePivot(0.2f, stheight, descr_pivot, true));
        cursor.Fade(CursorType.Default, 0.15f );
        return true;
    }
    public void UpdateLabel()
    {
        if(currentdata!=null) SetLabel(currentdata.Item1, currentdata.Item2, currentdata.Item3);
    }
    
    private void FixedUpdate()
    {
        if (update)
        {
            if (lowercodes.Count > 0)
            {
                // Opening: activate the holder, then grow it from 0.7 to full scale along the fade
                // curve over 0.2 seconds.
                lowerholder.gameObject.SetActive(true);
                lowerholder.localScale = new Vector3(0.7f, 0.7f, 1f);
                animer.Animate(lowerholder.gameObject, (RectTransform[] x, float t, bool close) =>
                {
                    t = fade.Evaluate(t);
                    x[0].localScale = new Vector3(0.7f + 0.3f * t, 0.7f + 0.3f * t, 1f);
                },0.2f);

            }
            else
            {
                animer.Animate(lowerholder.gameObject, (RectTransform[] x, float t, bool close) =>
                {
                    // Closing runs the curve backwards, so the scale goes from fade(1) to fade(0);
                    // the holder is deactivated when the callback argument is false.
                    t = fade.Evaluate(1f-t);
                    x[0].localScale = new Vector3(t, t, 1f);
                }, 0.2f,(x)=> {
                    if(!x) lowerholder.gameObject.SetActive(false);
                });

            }
            update = false;
        }
    }
    public void UpdateLowerLabel()
    {
        if (!inited) return;
        // The flag is set even with no entries, so the next FixedUpdate closes the strip; rows are
        // rebuilt only when entries exist.
        update = true;
        if (lowercodes.Count <= 0) return;
        Utils.DisableChilds(lowerholder.GetChild(0));
        List<ItemDescriptor.Code> codes = new List<ItemDescriptor.Code>();
        codes.AddRange(lowercodes.Values);
        for (int i = 0; i < codes.Count; i++)
        {
            // word names a public static field of Controls holding a KeyCode, so the icon follows
            // the current binding; unknown names are skipped and leave row i inactive.
            System.Reflection.FieldInfo type = typeof(Controls).GetField(codes[i].word, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            if (type == null) continue;
            KeyCode key = (KeyCode)type.GetValue(null);
            Transform e = lowerholder.GetChild(0).GetChild(i);
            e.gameObject.SetActive(true);
            Text txt = e.GetComponent<Text>();
            txt.text = Language.ReadSentence(codes[i].code, true);
            Image keyimg = e.GetChild(0).GetComponent<Image>();
            SetIco(key, keyimg);
            SetOffset(keyimg.rectTransform, txt);
        }
    }
    public void RemoveLowerLabel(int code)
    {
        if (lowercodes.Remove(code)) UpdateLowerLabel();
    }
    /// <summary>
    /// The NoUpdate variants change the set without rebuilding it, so a caller can batch changes
    /// and call UpdateLowerLabel once.
    /// </summary>
    public void RemoveLowerNoUpdate(int code)
    {
        lowercodes.Remove(code);
    }
    public void SetLowerNoUpdate(int code, ItemDescriptor.Code codes)
    {
        if (!lowercodes.ContainsKey(code))
        {
            lowercodes.Add(code, codes);
        }
    }
    public void SetLowerLabel(int code, ItemDescriptor.Code codes)
    {
        // An id that is already present keeps its existing entry, and nothing is redrawn.
        if (!lowercodes.ContainsKey(code))
        {
            lowercodes.Add(code, codes);
            UpdateLowerLabel();
        }
    }
    #endregion
    
    public bool SetLabel(CursorType typ, ItemDescriptor.Code[] codes, ItemDescriptor client )
    {
        if(!inited) return false;
        if (currentItem != null && client != currentItem) return false;
        currentdata = new Tuple<CursorType, ItemDescriptor.Code[], ItemDescriptor>(typ, codes, client);
        currentItem = client;
        if (corut != null)
        {
            StopCoroutine(corut);
            corut = null;
        }
        Transform holder = descr_pivot.transform.GetChild(0);
        Utils.DisableChilds(holder);
        List<ItemDescriptor.Code> codesL = new List<ItemDescriptor.Code>();
        codesL.AddRange(codes);
        if (additcodes.Count > 0) {
            foreach (var e in additcodes.Values) {
                // Conditions are checked against the client's GameObject on each call.
                if(e.Item1(client.gameObject)) {
                    codesL.AddRange(e.Item2);
                }
            }
        }
        for (int i = 0; i < codesL.Count; i++)
        {
            System.Reflection.FieldInfo type = typeof(Controls).GetField(codesL[i].word, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            if (type == null) continue;
            KeyCode key = (KeyCode)type.GetValue(null);
            Transform e = holder.GetChild(i);
            e.gameObject.SetActive(true);
            Text txt = e.GetComponent<Text>();
            txt.text = Language.ReadSentence(codesL[i].code, true);
            Image keyimg = e.GetChild(0).GetComponent<Image>();
            SetIco(key, keyimg);
            SetOffset(keyimg.rectTransform, txt);
        }
        // Counts every code, including skipped ones, plus 5; for example, a row height of 30 and 3
        // codes give 95.
        stheight = (stepheight*codesL.Count)+5;
        corut = StartCoroutine(AnimatePivot(0.4f, stheight, descr_pivot, false));
        cursor.Fade(typ, 0.15f);
        return true;
    }
    private IEnumerator AnimatePivot(float time, float startHeight, RectTransform target, bool close)
    {
        float deltatime = 0;
        if (close)
        {
            // Closing skips ahead by how far the panel has already shrunk. With startHeight 95 and
            // a current height of 95, the value is negative and clamps to 0, a full close. At 47.5
            // the close starts near 0.079 seconds, and at -10 it gives 0.2, so the loop is
            // skipped.
            deltatime = Mathf.Clamp01((1-((target.sizeDelta.y+10)/startHeight))*time);
        }
        while (deltatime < time)
        {
            deltatime += Time.deltaTime;
            float progress = deltatime / time;
            if(close) target.sizeDelta = new Vector2(target.sizeDelta.x, (1-fade.Evaluate(progress))*startHeight);
            else target.sizeDelta = new Vector2(target.sizeDelta.x, fade.Evaluate(progress) * startHeight);
            yield return null;
        }
        // Snaps to the exact end height: -10 when closed, startHeight when open.
        if(close) target.sizeDelta = new Vector2(target.sizeDelta.x, -10);
        else target.sizeDelta = new Vector2(target.sizeDelta.x, startHeight);
        corut = null;
    }

}
