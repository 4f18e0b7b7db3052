/*
 * Moves a scene camera from the player's current view to its own stored local pose and back,
 * handing the view over and then returning it to the player. Enable runs CamMoving on a
 * SingleCoroutine: it takes the player camera from ChangeView, snaps this camera onto it, then
 * eases over 0.8 seconds along the curve to the pose captured in the constructor. Disable clears
 * active and runs CamMovingBack, which eases toward the player camera, returns the view and resets
 * the stored pose. The three events fire at the start of each move and at the end of the move
 * back.
 */
using System;
using System.Collections;
using UnityEngine;


public class CameraMover
{
    /// <summary>
    /// Set true only once the forward move has finished; Disable clears it at once, before the move
    /// back begins.
    /// </summary>
    public bool active { get; private set; }
    SingleCoroutine corut;
    MonoBehaviour beh;
    Camera camer, playerCam;
    Player pl;

    AnimationCurve camMoveCurve;

    /// <summary>
    /// Local pose captured at construction; the forward move ends on it and the move back restores
    /// it.
    /// </summary>
    Vector3 stpos;
    Quaternion strot;

    public event Action onCamMove, onCamMoveBack, onCamMoveBackFinally;
    
    /// <summary>
    /// Camera, perspective variant. Player meets this obj.
    /// </summary>
    public CameraMover(MonoBehaviour beh, Camera targetCam, AnimationCurve camMoveCurve)
    {
        // A shared no-op handler means the events can be invoked without a null check.
        var void0 = new Action(() => { });
        this.beh = beh;
        pl = Sing<Player>.get;
        camer = targetCam;
        corut = new SingleCoroutine(beh);
        this.camMoveCurve = camMoveCurve;
        stpos = camer.transform.localPosition;
        strot = camer.transform.localRotation;
        onCamMove = void0;
        onCamMoveBack = void0;
        onCamMoveBackFinally = void0;
    }

    public void Enable()
    {
        corut.StartCoroutine(CamMoving(0.8f));
    }

    public void Disable()
    {
        active = false;
        corut.StartCoroutine(CamMovingBack(0.8f));
    }

    IEnumerator CamMoving(float time)
    {
        onCamMove();
         
        playerCam = pl.ChangeView();
        // Snapping to the player camera in world space makes the move start from exactly what the
        // player saw.
        camer.transform.position = playerCam.transform.position;
        camer.transform.rotation = playerCam.transform.rotation;
        camer.gameObject.SetActive(true);

        Utils.LateStart(5, () => Sing<CursorFade>.get.Fade(CursorType.Empty, 0.1f));

        Sing<LeftMenu>.get.Hide();

        float timer = 0;
        // The start pose is read after the snap and in local space, so the lerp runs from the
        // player's view to stpos.
        Quaternion locrot = camer.transform.localRotation;
        Vector3 locpos = camer.transform.localPosition;
        float delta = 0;
        while (timer < time)
        {
            // The loop can end with timer/time above 1, e.g. time 0.8 with 0.3 s frames evaluates
            // at 0.375, 0.75 and 1.125, so the exact end pose is set after the loop.
            yield return null;
            timer += Time.deltaTime;
            delta = camMoveCurve.Evaluate(timer / time);
            camer.transform.localPosition = Vector3.Lerp(locpos, stpos, delta);
            camer.transform.localRotation = Quaternion.Lerp(locrot, strot, delta);
        }

        camer.transform.localPosition = stpos;
        camer.transform.localRotation = strot;

        CursorData.Busy("atm");

        active = true;
        corut.EndCoroutine();
    }

    IEnumerator CamMovingBack(float time)
    {
        onCamMoveBack();

        CursorData.Free("atm");

        float timer = 0;
        float delta = 0;
        var transform = camer.transform.parent;
        var currPos = camer.transform.localPosition;
        var currRot = camer.transform.localRotation;
        while (timer < time)
        {
            yield return null;
            timer += Time.deltaTime;
            delta = camMoveCurve.Evaluate(timer / time);
            // The target is re-read every frame and converted into the parent's local space, so
            // the camera follows the player camera even if it moves meanwhile.
            camer.transform.localPosition = Vector3.Lerp(currPos, transform.InverseTransformPoint(playerCam.transform.position), delta);
            camer.transform.localRotation = Quaternion.Lerp(currRot, Quaternion.Inverse(transform.rotation) * playerCam.transform.rotation, delta);
        }

        // The camera is hidden before the view goes back to the player, and its stored pose is
        // restored so it rests there while inactive.
        camer.gameObject.SetActive(false);

        pl.ReturnView();
        playerCam = null;

        camer.transform.localPosition = stpos;
        camer.transform.localRotation = strot;

        Sing<CursorFade>.get.Fade(CursorType.Default, 0.1f);

        onCamMoveBackFinally();
        corut.EndCoroutine();
    }
}
