/*
 * Handles the ignition, where a raycast interaction either starts cranking or shuts the engine
 * off. With the engine off and a battery present, it computes a required crank time, loops the
 * crank sound and turns the key. duringCast counts time while Interact is held: reaching the
 * required time starts the engine, and an earlier release interrupts. Two SingleCoroutine slots
 * keep one crank timer and one key rotation, and engine on/off events update the prompt.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0108, 0618

public class CarStarter : Raycast, ScrCarController.CarSubscriber
{
    private float flushtimer = 0f, needlength = 0f, turnspeed = 0.2f;
    private ItemHighlight highlight;
    private ScrCarController car;

    public bool withrotation;
    public Vector3 rot;
    private AudioSource source;
    public AudioClip succcesFlush, endFlush, FlushProcess;
    private Quaternion startrot;
    private SingleCoroutine corut, rotcorut;

    public ScrCarController.CarEvents[] events => new ScrCarController.CarEvents[] { ScrCarController.CarEvents.EngineOff, ScrCarController.CarEvents.EngineOn };

    public void UpdateData(ScrCarController.CarEvents eventtype)
    {

        // The prompt code depends only on isWorking; the event type is not read.
        highlight.UpdateData(new ItemDescriptor.Code [] { new ItemDescriptor.Code(car.isWorking ? 8807 : 8806, "Interact") }, CursorType.Ignition);
    }

    private void Awake()
    {
        startrot = transform.localRotation;
        corut = new SingleCoroutine(this);
        rotcorut = new SingleCoroutine(this);
        car = GetComponentInParent<ScrCarController>();
        // Removing before adding keeps a single subscription entry.
        car.carsubs.Remove(this);
        car.carsubs.Add(this);
    }

    private void Start()
    {
        source = GetComponent<AudioSource>();
        source.loop = true;
        highlight = gameObject.AddComponent<ItemHighlight>();
        highlight.SetData(2.2f, new ItemDescriptor.Code[] { new ItemDescriptor.Code(car.isWorking ? 8807 : 8806, "Interact") }, CursorType.Ignition, manualtags);
    }

    public override void OnRaycast(float dist)
    {
        flushtimer = 0f;
        // Without a battery, only a running engine can be handled.
        if (car.getBattery == null && !car.isWorking)
        {
            Sing<ErrorHandler>.get.ShowError(8808, ErrorType.Neutral, false);
            return;
        }
        source.clip = null;
        source.Stop();
        if (!car.isWorking)
        {
            // A weak battery (under 0.2) or an empty tank sets a practically unreachable crank
            // time. Otherwise charge 0.8 gives round(0.2/0.125) = 2, plus 2, so four clip lengths;
            // a longitudinal speed above 3 makes it 0.
            if(car.getBattery.getCharge() < 0.2f || car.RelativeFuel < 0.001f) needlength = 100000f;
            else
            needlength = (Mathf.RoundToInt((1f-car.getBattery.getCharge())/0.125f)+2) * FlushProcess.length * (car.longitSpeed>3f?0:1);
            source.clip = FlushProcess;
            source.Play();
            // The key turns to twice rot while cranking and settles at rot once the engine starts.
            rotcorut.StartCoroutine(rotate(Vector3.zero, rot * 2f));
            corut.StartCoroutine(duringCast());
        }
        else
        {
            car.PushEngine(false);
            rotcorut.StartCoroutine(rotate(rot, Vector3.zero));
        }

    }

    private System.Collections.IEnumerator rotate(Vector3 strot, Vector3 targetrot)
    {
        if (!withrotation)
            yield break;
        float timer = 0f;
        Quaternion strt = Quaternion.Euler(strot), endrt = Quaternion.Euler(targetrot);

        // Resumes from the current angle: the share of the turn already covered, scaled to
        // turnspeed, becomes the starting timer, so a half-turned key needs half the time.
        timer = Quaternion.Angle(Quaternion.Inverse(startrot) * transform.localRotation, strt) / Quaternion.Angle(strt, endrt);
        timer *= turnspeed;

        while(timer < turnspeed)
        {
            timer += Time.deltaTime;
            float delta = timer / turnspeed;
            transform.localRotation = Quaternion.Lerp(strt, endrt, delta);
            yield return null;
        }

        rotcorut.EndCoroutine();
    }

    private System.Collections.IEnumerator duringCast()
    {
        while(true)
        {
            if (!Input.GetKey(Controls.Interact))
            {
                Interrupt();
                corut.EndCoroutine();
                yield break;
            }
            flushtimer += Time.deltaTime;
            if (flushtimer > needlength)
            {
                
                source.Stop();
                source.clip = null;
                corut.EndCoroutine();
                rotcorut.StartCoroutine(rotate(rot * 2f, rot));
                car.PushEngine(true);
                yield break;
            }
            yield return null;
        }
    }

    public void StarterSound(bool state)
    {
        if (state)
        {
            source.PlayOneShot(succcesFlush, 0.45f);
        }
        else source.PlayOneShot(endFlush, 0.4f);
    }

    private void Interrupt()
    {
        flushtimer = 0f;
        source.clip = null;
        source.Stop();
        source.PlayOneShot(endFlush, 0.4f);
        rotcorut.StartCoroutine(rotate(rot*2f, Vector3.zero));
    }

    /// <summary>
    /// Looking away in the middle of cranking stops the timer and plays the interrupt, the same as
    /// releasing the key.
    /// </summary>
    public override void EndRaycast(float dist)
    {
        if (corut.started)
        {
            corut.Reset();
            Interrupt();
        }
    }
}
