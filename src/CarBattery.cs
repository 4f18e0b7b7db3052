/*
 * Tracks a battery charge clamped to 0..1 by Use and Charge, and reports that charge scaled by the
 * item's wear value.
 */
using UnityEngine;

public class CarBattery : MonoBehaviour
{
    private TechnicItem tc;
    private float charge = 1f;

    private void Start() => tc = GetComponent<TechnicItem>();

    public float getCharge() => tc.weartear * charge;


    public void Use(float delta) => charge = Mathf.Clamp01(charge - delta);
    public void Charge(float delta) => charge = Mathf.Clamp01(charge + delta);
}
