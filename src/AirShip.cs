/*
 * Moves a ship forward by a fixed distance each physics step and flashes its light material on a
 * timer. The timer only runs while no flash is in progress. Once 260 seconds of fixed time have
 * passed, the ship destroys itself on the first step its flasher is not visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AirShip : MonoBehaviour
{
    public float speed = 0.1f;
    private float ddtime = 0;
    private const float deadtime = 260;

    public MeshRenderer flasher;
    Material mat;

    SingleCoroutine corut;

    private void Start()
    {
        corut = new SingleCoroutine(this);
        // Reading .material gives this renderer its own material instance, so emission changes do
        // not affect other ships.
        mat = flasher.material;
    }

    private void FixedUpdate()
    {
        ddtime += Time.fixedDeltaTime;

        if (ddtime > deadtime && !flasher.isVisible)
        {
            Destroy(gameObject);
            ddtime = 0;
            return;
        }

        // speed is distance per fixed step, not per second.
        transform.position += transform.forward * speed;

        if (corut.started) return;

        // A new flash starts once more than duration seconds have passed since the last flash
        // ended.
        timer += Time.fixedDeltaTime;
        if (timer > duration)
        {
            corut.StartCoroutine(flashing(0.2f));
            timer = 0;
        }
    }

    public float duration = 1.2f; float timer = 0;

    public AnimationCurve lightcurve;
    public Color EmitColor;

    IEnumerator flashing(float flashtime)
    {
        float owntimer = 0;
        mat.SetColor("_EmissionColor", Color.black);
        while (owntimer < flashtime)
        {
            owntimer += Time.deltaTime;

            float del = owntimer / flashtime;
            // The emission rises from black toward three times EmitColor, shaped by lightcurve
            // over flashtime, and is set back to black at the end.
            mat.SetColor("_EmissionColor", Color.Lerp(Color.black, EmitColor * 3, lightcurve.Evaluate(del)));
            yield return null;
        }
        mat.SetColor("_EmissionColor", Color.black);
        corut.EndCoroutine();
    }

}
