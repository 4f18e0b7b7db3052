/*
 * An interactable button that runs OnPress when raycast within 1.6 units, plays an on or off
 * sound, and shows the matching prompt through an ItemHighlight.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class Button : Raycast
{
    public float volume = 0.25f;

    private float distance = 1.6f;

    private ItemHighlight highlighter;

    public UnityEngine.Object target;

    public string stateMethod;

    public UnityEvent OnPress;

    public AudioClip enab;

    public AudioClip disab;

    public string helperCode;

    public int enablID;

    public int disablID;

    private AudioSource source;

    private Func<bool> statemth;

    private void UpdateButton()
    {
        bool isOn = this.statemth();
        this.highlighter.UpdateData(new ItemDescriptor.Code[]
        {
            new ItemDescriptor.Code((!isOn) ? this.disablID : this.enablID, "Interact")
        }, CursorType.Light);
    }

    private void Start()
    {
        this.source = base.GetComponent<AudioSource>();
        this.highlighter = base.gameObject.AddComponent<ItemHighlight>();
        this.highlighter.SetData(this.distance, new ItemDescriptor.Code[0], CursorType.Default, this.manualtags);
        // Binds stateMethod, which must be a public parameterless bool method on target; a missing
        // or mismatched method makes Start throw.
        this.statemth = (Func<bool>)this.target.GetType().GetMethod(this.stateMethod).CreateDelegate(typeof(Func<bool>), this.target);
        this.UpdateButton();
    }

    public override void StartRaycast(float dist)
    {
        this.UpdateButton();
    }

    public override void OnRaycast(float dist)
    {
        if (dist > this.distance)
        {
            return;
        }
        this.OnPress.Invoke();
        // State is read after OnPress, so the sound and prompt reflect the new state: enab plays
        // when the button is now on.
        bool isOn = this.statemth();
        this.source.PlayOneShot((!isOn) ? this.disab : this.enab, this.volume);
        this.UpdateButton();
    }
}
