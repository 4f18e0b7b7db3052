/*
 * Makes a rigidbody door interactive: while closed it is held by a FixedJoint, and a raycast
 * interaction swaps that for a hinge rebuilt from settings captured in Start and pushes the door
 * open. A second interaction pushes it back. For up to three seconds it then waits for the door to
 * come within one degree of its rest rotation, snaps it to its rest pose, locks it again and
 * switches the highlight prompt back to open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
public class DynamicDoor : Raycast
{
    [SerializeField] bool outline = false;
    public bool opened { get; private set; } = false;
    SingleCoroutine closeCorut;

    public UnityEvent onOpen;
    public UnityEvent onClose;
    ItemDescriptor.Code openCode = new ItemDescriptor.Code(8799,"Interact");
    ItemDescriptor.Code closeCode = new ItemDescriptor.Code(8800, "Interact");

    public override void OnRaycast(float dist)
    {
        // Calls from farther than 1.6 units are ignored. Any accepted call first resets the close
        // watcher, which drops a pending close check.
        if (dist > distance) return;
        
        closeCorut.Reset();
        if (!opened)
        {
            Destroy(jnt);
            var hinge = rb.gameObject.AddComponent<HingeJoint>();
            hinge.axis = axis;
            hinge.autoConfigureConnectedAnchor = false;
            hinge.connectedAnchor = connectedAnchor;
            hinge.connectedBody = rbConnected;
            hinge.useLimits = true;
            hinge.limits = limit;
            jnt = hinge;

            rb.AddForce(transform.forward * rb.mass * 2f, ForceMode.Impulse);
            arr[0] = closeCode;
            highlighter.UpdateData(arr, CursorType.Take);
            opened = true;
            onOpen.Invoke();
        }
        else
        {
            rb.AddForce(-transform.forward * rb.mass * 4f, ForceMode.Impulse);
            // If the door doesn't come back within 3 seconds it stays open, and another
            // interaction is needed to close it.
            closeCorut.StartCoroutine(CloseCheck(3f));
        }
    }
    IEnumerator CloseCheck(float time)
    {
        float timer = 0;

        while (timer < time)
        {
            yield return null;
            timer += Time.deltaTime;

            if (Quaternion.Angle(rb.transform.localRotation, stRot) < 1)
            {
                opened = false;
                arr[0] = openCode;
                highlighter.UpdateData(arr, CursorType.Take);

                rb.transform.localPosition = stPos;
                rb.transform.localRotation = stRot;

                Destroy(jnt);
                CreateFixedJoint();
                onClose.Invoke();
                closeCorut.EndCoroutine();
                yield break;
            }
        }
        closeCorut.EndCoroutine();
    }
    void CreateFixedJoint()
    {
        var fixj = rb.gameObject.AddComponent<FixedJoint>();
        fixj.connectedBody = rbConnected;
        jnt = fixj;
    }
    const float distance = 1.6f;
    [SerializeField]
    Rigidbody rb;
    Joint jnt;
    Quaternion stRot;
    Vector3 stPos;
    ItemHighlight highlighter;
    Player pl;
    ItemDescriptor.Code[] arr;
    JointLimits limit;
    Vector3 connectedAnchor;
    Rigidbody rbConnected;
    Vector3 axis;

    /// <summary>
    /// rb must carry a HingeJoint at start. Its axis, anchor, connected body and limits are saved,
    /// and the hinge is replaced by a FixedJoint, so the door starts locked at the pose recorded
    /// here.
    /// </summary>
    void Start()
    {
        closeCorut = new SingleCoroutine(this);
        arr = new ItemDescriptor.Code[]{ openCode};
        pl = Sing<Player>.get;

        var hinge = rb.GetComponent<HingeJoint>();
        connectedAnchor = hinge.connectedAnchor;
        hinge.autoConfigureConnectedAnchor = false;
        rbConnected = hinge.connectedBody;
        axis = hinge.axis;
        limit = hinge.limits;

        Destroy(hinge);
        CreateFixedJoint();
        stRot = rb.transform.localRotation;
        stPos = rb.transform.localPosition;

        highlighter = gameObject.AddComponent<ItemHighlight>();
        highlighter.outlined = outline;
        highlighter.SetData(distance, arr, CursorType.Take, manualtags);
    }
}
