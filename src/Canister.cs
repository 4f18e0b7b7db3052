/*
 * Pours liquid from a held container into a Fillable that the player aims at, while the hit button
 * is held. A hit command casts from the player, and Request checks the liquid type, the remaining
 * volume and the target's own consent. Only then does the fill coroutine run through the player's
 * CustomAnimator under the Filling busy flag. The coroutine swings the container from the hand
 * pose to a pose above the target and drains litres through the function returned by target.Open.
 * It then swings back and frees the busy flag, and the animator callback hides the stream and
 * closes the cap.
 */
using System.Collections;
using UnityEngine;
using Newtonsoft.Json;
using Club.Saves;

#pragma warning disable 0108, 0618

[JsonObject(MemberSerialization.OptIn)]
public class Canister: CommandReceiver, ISaveable {
    public FillType filltype; //Тип жидкости в бутыли
    [JsonProperty]
    private float litres = 4f;
    public float maxLitres = 4f;
    Player pl;
    public AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    CustomAnimator animator;
    Transform fillpivot;
    ParticleSystem poiler;
    AudioSource source;
    AudioClip opencap;
    AudioClip endpour;
    AudioClip pouring;
    Cap cap;
    Item itm;
    Club.Saves.Save.Saver m_saver;
    /// <summary>
    /// World offset from the container origin to the pour pivot; TargetPos subtracts it, scaled by
    /// 1.3, so the neck rather than the origin lands near the target.
    /// </summary>
    Vector3 neckToOrigin => fillpivot.transform.position - transform.position;
    public Club.Saves.Save.Saver saver => m_saver;

    private void Awake() 
    { 
        litres = maxLitres;
        m_saver = new Club.Saves.Save.Saver(this);
    }

    private void Start() {
        opencap = Res<AudioClip>.Load("Sounds/opencap");
        endpour = Res<AudioClip>.Load("Sounds/endpour");
        pouring = Res<AudioClip>.Load("Sounds/pouring");
        source = GetComponent<AudioSource>();
        itm = GetComponent<Item>();
        cap = new Cap(GetComponent<MeshFilter>(), itm.getId, Cap.Tag.Item, transform.Find("cap").gameObject);
        cap.Open(false);
        pl = Sing<Player>.get;
        animator = new CustomAnimator(this, pl);
        // Child order matters here: child 1 is the pour pivot and child 2 holds the stream
        // particle system.
        fillpivot = transform.GetChild(1);
        poiler = transform.GetChild(2).GetComponent<ParticleSystem>();
        poiler.gameObject.SetActive(false);
    }

    #region HELP_FUNCTIONS
    /// <summary>
    /// Bundles the target with its owner so TargetPos and TargetRot can take it by ref on every
    /// frame.
    /// </summary>
    struct coruterData
    {
        public Fillable target;
        public Canister this_;
    }
    #endregion

    public override KeyCode[] kcodes => new KeyCode[] { Controls.MouseHit };

    public override string[] rTag => new string[] { };

    public override void OnReceiveCommand(string tag, object source, object arg) {}
    /// <summary>
    /// A mismatched liquid type fails silently; with notify set, an empty container (under 0.01
    /// litres) and a refusal from the target each show a neutral error.
    /// </summary>
    private bool Request(Fillable filler, bool notify) {
        if (filltype != filler.filltyp) return false;
        if (litres < 0.01f) { if (notify) Sing<ErrorHandler>.get.ShowError(8809, ErrorType.Neutral, false); return false;}
        if (filler.Request()) return true;
        else
        { if (notify) Sing<ErrorHandler>.get.ShowError(8810, ErrorType.Neutral, false); return false; }
    }
    /// <summary>
    /// Offers at most val litres, clamped to what remains: with 0.003 left and val 0.004, only
    /// 0.003 is offered. Litres drops only if fill_func accepts, and returning false below 0.01
    /// litres ends the pour loop.
    /// </summary>
    private bool Fill(float val, System.Func<float, bool> fill_func, bool notify)
    {
        if (litres < 0.01f) { if (notify) Sing<ErrorHandler>.get.ShowError(8809, ErrorType.Neutral, false); return false; }
        float toFill = Mathf.Clamp(val, 0f, litres); //Проверка на опустошение бутылки
        if (fill_func(toFill)) {
            litres -= toFill;
            return true;
        }
        else { if (notify) Sing<ErrorHandler>.get.ShowError(8810, ErrorType.Neutral, false); return false; }
    }

    IEnumerator fill(Fillable target, SingleCoroutine corut) {
        #region POUR_PREPARE
        coruterData coData = default;
        coData.target = target;
        coData.this_ = this;
        #endregion
        
        source.PlayOneShot(opencap, 0.7f);
        cap.Open(true);
        
        //Вытянуть бутыль над приёмником
        yield return new WaitForSeconds(0.04f);
        GlobalLoader gloader = Sing<GlobalLoader>.get;
        float timer = 0f, duration = 0.35f, p = 0f;
        yield return null;
        bool skip = false;
        // Over 0.35 s the container eases from the hand pose to the target pose along curve.
        // Releasing the button sets skip and stops the stream, and the stream starts once progress
        // passes 95%.
        while (timer < duration) {
            if (!Input.GetKey(Controls.MouseHit))
            {
                skip = true;
                poiler.Stop();
                poiler.gameObject.SetActive(false);
                break;
            }
            timer += Time.deltaTime;
            p = timer / duration;
            transform.position = Vector3.Lerp(itm.transform.parent.TransformPoint(itm.handPos), TargetPos(ref coData), curve.Evaluate(p));
            transform.rotation = Quaternion.Lerp(itm.transform.parent.rotation * Quaternion.Euler(itm.handrot), TargetRot(ref coData), p);
            if (p > 0.95f && !poiler.isPlaying)
            {
                poiler.gameObject.SetActive(true);
                poiler.Play();
            }
            yield return null;
        }

        if (!skip) //Если игрок не отменил налитие
        {
            transform.position = TargetPos(ref coData);
            transform.rotation = TargetRot(ref coData);
        }

        #region POUR
        // Pours 0.25 litres per second of frame time, so at 60 fps each frame asks for about
        // 0.0042 litres.
        System.Func<float, bool> fill_func = target.Open();
        source.clip = pouring;
        source.loop = true;
        source.Play();
        DataShower shower = Sing<DataShower>.get;
        PoilDescriptor poilLabel = shower.ShowLabel<PoilDescriptor>(this);
        while (Fill(Time.deltaTime * 0.25f, fill_func, false))
        {
            if(!Input.GetKey(Controls.MouseHit))
            {
                target.End();
                break;
            }
            poilLabel.UpdateLabel(this, target);
            // The pose is reapplied every frame so the container keeps following the target and
            // the camera while pouring.
            transform.position = TargetPos(ref coData);
            transform.rotation = TargetRot(ref coData);
            yield return null;
        }
        #endregion

        #region POUR_FINISH
        shower.HideLabel(this, -1f);
        source.clip = null;
        source.loop = false;
        source.Stop();
        target.End();
        //Закрыть бутыль
        pl.busier.Free(ItemBusy.Filling);
        timer = 0f; duration = 0.35f;
        DynamicTransform dtr = gloader.GetDynamicTransform(transform.position);
        Quaternion rot = transform.rotation;
        poiler.Stop();
        if (!skip){ source.PlayOneShot(endpour); }
        // After a cancelled approach the return starts part way. Timer is the container's distance
        // to the target over the hand's distance to it, times duration. For example, 0.2 m against
        // 0.8 m gives 0.0875 of 0.35 s, so three quarters of the swing remains.
        if (skip) timer = (target.transform.position - transform.position).magnitude / (target.transform.position - transform.parent.TransformPoint(itm.handPos)).magnitude * duration;
        while (timer < duration) {
            timer += Time.deltaTime;
            p = timer / duration;
            transform.position = Vector3.Lerp(dtr.position, itm.transform.parent.TransformPoint(itm.handPos), curve.Evaluate(p));
            transform.rotation = Quaternion.Lerp(rot, itm.transform.parent.rotation * Quaternion.Euler(itm.handrot), p);
            yield return null;
        }
        // Snaps exactly to the local hand pose once the return lerp ends.
        transform.localPosition = itm.handPos;
        transform.localEulerAngles = itm.handrot;
        gloader.ReturnDynamicTransform(dtr);
        #endregion


        corut.EndCoroutine();
    }

    /// <summary>
    /// Hides the pour label if the object is disabled before the coroutine reaches its own
    /// HideLabel.
    /// </summary>
    private void OnDisable()
    {
        var shower = Sing<DataShower>.get;
        if(shower != null)
        {
            shower.HideLabel(this, -1);
        }
    }

    #region POSITIONING
    Vector3 TargetPos(ref coruterData data) => data.target.transform.position - neckToOrigin * 1.3f + data.target.transform.up * 0.09f;
    Quaternion TargetRot(ref coruterData data) {
        // Up points halfway between straight down and the camera's horizontal left, which tips the
        // container sideways. Forward faces back toward the camera, flattened onto the target's
        // plane.
        Vector3 up = -Vector3.Lerp(Vector3.ProjectOnPlane(pl.cam.transform.right, Vector3.up), Vector3.up, 0.5f);
        Vector3 forward = Vector3.ProjectOnPlane(-pl.cam.transform.forward, data.target.transform.up);
        return Quaternion.LookRotation(forward, up);
    }
    #endregion

    public override void OnReceiveCommand(KeyCode code, object src, object arg)
    {
        // Acts only on a Fillable hit within 3 units by the player's cast.
        if(pl.PushCast(out var hit, 3f))
        {
            var fillable = hit.transform.GetComponent<Fillable>();
            if(fillable != null)
            {
                if(Request(fillable, true))
                {
                    animator.Animate(fill(fillable, animator.coruter), delegate 
                    {
                        poiler.gameObject.SetActive(false);
                        cap.Open(false);
                    }, ItemBusy.Filling);
                }
            }
        }
    }
}
