/*
 * Runs the phone's camera mode. StartSession blurs the view, locks the cursor, eases the phone
 * model to targetPos and targetRot, and starts a loop that renders the camera each frame. In that
 * loop the mouse turns the view, left click takes a photo and right click ends the session. Each
 * photo is read into a Texture2D, wrapped in an InformedTexture and added to allImages, which
 * holds at most 15. The texture's slot 0 is filled only when an IbaySold lies under the crosshair.
 * EducatorData gives read-only queries about the session, zoom, aim and last photo.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs a captured texture with five string slots; TakeShot writes the packed IbaySold data into
/// slot 0.
/// </summary>
public class InformedTexture
{
    public bool IsNull { get => texture == null; }
    public Texture2D texture;
    string[] data = new string[5];
    public bool ReadData(int code, out string res)
    {
        res = null;
        // A code of 5 or more, or an empty slot, returns false with res set to null.
        if (code >= data.Length || String.IsNullOrEmpty(data[code])) return false;
        else
        {
            res = data[code];
            return true;
        }
    }
    public void SetData(int code, string sdata)
    {
        // Codes of 5 or more are ignored without effect.
        if (code >= data.Length) return;
        data[code] = sdata;
    }
}

public class PhoneCamera : MonoBehaviour
{
    /// <summary>
    /// Answers questions about the session without exposing the PhoneCamera itself: whether a
    /// session runs, the zoom level, aim and the last photo.
    /// </summary>
    public struct EducatorData
    {
        PhoneCamera cam;
        public EducatorData(PhoneCamera cam)
        {
            this.cam = cam;
        }
        public bool sessionStarted { get => cam.SessStart; }
        public float zoom { get => cam.zoom_value; }
        public bool CheckCast(GameObject target)
        {
            RaycastHit hit;
            // Uses the same origin, direction and 7.0 range as TakeShot, so it reports what a
            // photo taken now would aim at.
            bool hitted = Physics.Raycast(cam.cam.transform.position, cam.cam.transform.forward, out hit, 7.0f);
            return hitted && hit.transform.gameObject == target;
        }
        public bool IsShoted(IbaySold c)
        {
            InformedTexture tex;
            // Checks only the newest image. It returns false when the list is empty, the texture
            // is null, or slot 0 is empty because nothing was recognised.
            if (cam.allImages.Count == 0 || (tex = cam.allImages[cam.allImages.Count - 1]).IsNull || !tex.ReadData(0, out string str)) return false;
            return IbaySold.ReadCameraData(str).name == c.GetName();
        }
    }
    SingleCoroutine corut;
    SingleCoroutine ease;
    Player pl;
    AnimationCurve curve;
    public Vector3 targetPos;
    public Vector3 targetRot;
    /// <summary>
    /// The delegates start as empty lambdas, so they can be invoked without a null check.
    /// </summary>
    Action stsess = () => { };
    Action endsess = () => { };
    public BlurMask mask;
    public bool SessStart { get; private set; } = false;
    Action<Texture2D> shot = (Texture2D a) => { };
    public Camera cam;
    public Light camlight;
    Phone ph;
    Ibay ibay;
    void OnHome()
    {
        EndSession(true);
        CamLight(false);
    }
    /// <summary>
    /// Ends the session without easing, unlike OnHome, because the phone is being hidden.
    /// </summary>
    void PhoneHide()
    {
        EndSession(false);
        CamLight(false);
        ease.Reset();
    }
    public void CamLight(bool state)
    {
        camlight.enabled = state;
    }
    public bool light_enabled { get => camlight.enabled; }
    void Start()
    {
        ibay = GetComponent<Ibay>();
        // The camera does not render on its own; Looking and TakeShot call Render explicitly into
        // its target texture.
        cam.enabled = false;
        ph = Sing<Phone>.get;
        ph.home += OnHome;
        Sing<LeftMenu>.get.OnPhoneHide += PhoneHide;
        curve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
        corut = new SingleCoroutine(this);
        ease = new SingleCoroutine(this);
        pl = Sing<Player>.get;
    }
    public event Action sessionStart
    {
        add
        {
            stsess -= value;
            stsess += value;
        }
        remove
        {
            stsess -= value;
        }
    }
    public event Action sessionEnd
    {
        add
        {
            endsess -= value;
            endsess += value;
        }
        remove
        {
            endsess -= value;
        }
    }
    /// <summary>
    /// Interpolates the phone transform through Phone.Move each frame using an ease-in-out curve,
    /// then snaps it to the exact end pose.
    /// </summary>
    IEnumerator Easing(Vector3 stpos, Quaternion strot, Vector3 endpos, Quaternion endrot, float time)
    {
        float timer = 0;
        while (timer < time)
        {
            timer += Time.deltaTime;
            float delta = curve.Evaluate(timer / time);
            ph.Move(delegate (Transform x)
            {
                x.localRotation = Quaternion.Lerp(strot, endrot, delta);
                x.localPosition = Vector3.Lerp(stpos, endpos, delta);
            });
            yield return null;
        }
        ph.Move(delegate (Transform x)
        {
            x.localPosition = endpos;
            x.localRotation = endrot;
        });
        ease.EndCoroutine();
    }
    public event Action<Texture2D> OnShot
    {
        add
        {
            shot -= value;
            shot += value;
        }
        remove
        {
            shot -= value;
        }
    }
    public NotifiedList<InformedTexture> allImages = new NotifiedList<InformedTexture>();
    int maximages = 15;
    public void RemoveImage(InformedTexture tex)
    {
        allImages.Change(x => x.Remove(tex));
        Destroy(tex.texture);
    }
    void TakeShot()
    {
        // Renders into cam.targetTexture, which must be set, and makes it the active render
        // texture so ReadPixels copies it into a new RGB565 texture. The previously active render
        // texture is restored afterwards.
        cam.Render();
        RenderTextureDescriptor des = cam.targetTexture.descriptor;
        Texture2D cur = new Texture2D(des.width, des.height, TextureFormat.RGB565, false);
        cur.filterMode = FilterMode.Bilinear;
        RenderTexture prv = RenderTexture.active;
        RenderTexture.active = cam.targetTexture;
        cur.ReadPixels(new Rect(0, 0, des.width, des.height), 0, 0);
        // No mipmaps are updated, and makeNoLongerReadable frees the CPU copy, so the pixels of
        // this texture can no longer be read from script.
        cur.Apply(false, true);
        RenderTexture.active = prv;

        InformedTexture inftex = new InformedTexture();
        inftex.texture = cur;

        RaycastHit hit;
        IbaySold sold;
        // Slot 0 is filled only when the ray hits, within 7 units, a transform with an IbaySold
        // whose item is not null.
        if (Physics.Raycast(cam.transform.position, cam.transform.forward, out hit, 7.0f) && (sold = hit.transform.GetComponent<IbaySold>()) != null && sold.item != null)
        {
            inftex.SetData(0, IbaySold.PackCameraData(ibay, sold));
        }
        allImages.Change(delegate (List<InformedTexture> x) { x.Add(inftex); });
        // The newest shot is added first. When that makes 16 entries, index 0 is removed and its
        // texture destroyed, which keeps the 15 most recent.
        if (allImages.Count > maximages)
        {
            Texture2D t = allImages[0].texture;
            allImages.Change(delegate (List<InformedTexture> x) { x.RemoveAt(0); });
            Destroy(t);
        }
        shot(cur);
    }
    Action durcapt;
    public event Action DuringCapture
    {
        add
        {
            durcapt -= value;
            durcapt += value;
        }
        remove
        {
            durcapt -= value;
        }
    }
    /// <summary>
    /// Runs once per frame until right click. The mouse buttons are fixed KeyCodes rather than
    /// Controls bindings, and durcapt subscribers run after the look update.
    /// </summary>
    IEnumerator Looking()
    {
        while (true)
        {
            cam.Render();
            if (Input.GetKeyDown(KeyCode.Mouse1))
            {
                // Stops this loop's coroutine before EndSession, which resets corut as well.
                corut.EndCoroutine();
                EndSession(true);
                yield break;
            }
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                TakeShot();
                ph.PlayShot(PhoneSounds.Photo);
            }
            pl.CustomLook(
                delegate (Transform campivot, Transform character, float intensity)
                {
                    Vector2 m = Player.GetMouseAxis;
                    Vector3 p = Utils.eulerRotation(campivot.transform.localRotation);
                    // Pitch change equals mouse y × frame time × sensitivity × 200. With y = 1,
                    // 0.016 s and sensitivity 0.5 that is 1.6 degrees, and the result is clamped
                    // to ±75.
                    p.x -= m.y * Time.smoothDeltaTime * Controls.sensitivity * 200f;
                    p.x = Mathf.Clamp(p.x, -75, 75);
                    campivot.transform.localEulerAngles = p;
                    p = Utils.eulerRotation(character.localRotation);
                    p.y += m.x * Time.smoothDeltaTime * Controls.sensitivity * 200f;
                    character.localEulerAngles = p;
                }, 0.0f);
            durcapt?.Invoke();
            yield return null;
        }
    }
    /// <summary>
    /// Maps a field of view of 50 to 0 and 11 to 1; a field of view of 30.5 gives 0.5.
    /// </summary>
    public float zoom_value { get => Mathf.InverseLerp(50.0f, 11.0f, cam.fieldOfView); }
    public void Zoom(float val)
    {
        val = Mathf.Clamp01(val);
        // The input is clamped to 0–1 first, so Zoom(0.5) sets a field of view of 30.5 and Zoom(2)
        // sets 11.
        cam.fieldOfView = Mathf.Lerp(50.0f, 11.0f, val);
    }

    public void StartSession()
    {
        // Repeated calls during a session are ignored. ForcedOff locks the cursor whatever names
        // CursorData holds.
        if (SessStart) return;
        SessStart = true;
        mask.Activate(true);
        GaussianBlur.SetIntensity(1.0f, 0.25f);
        CursorData.ForcedOff();
        ease.StartCoroutine(Easing(ph.startPos, Quaternion.Euler(ph.startRot), targetPos, Quaternion.Euler(targetRot), 0.25f));
        corut.StartCoroutine(Looking());
        stsess();
    }
    public void EndSession(bool ease_b)
    {
        if (!SessStart) return;
        SessStart = false;
        GaussianBlur.SetIntensity(0.0f, 0.25f);
        // Hands cursor control back to CursorData's name set.
        CursorData.ResetForced();
        // With ease_b false the phone stays in the camera pose, which is the path PhoneHide takes.
        if (ease_b) ease.StartCoroutine(Easing(targetPos, Quaternion.Euler(targetRot), ph.startPos, Quaternion.Euler(ph.startRot), 0.25f));
        corut.Reset();
        endsess();
    }
}
