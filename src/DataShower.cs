/*
 * Shows pop-up panels, one at a time, each a child object carrying a DataShowerDescr and owned by
 * the client object that opened it. ShowLabel finds the child of the requested type, replaces the
 * open panel unless that panel's priority in the static order table is higher, and scales the new
 * one in with a curve. HideLabel, accepted only from the current client, either shrinks the panel
 * out at once or arms a delay that FixedUpdate counts down before calling it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Base for panels: OnClose runs whenever a panel is closed or replaced, and resetSize is passed to
/// UIAnimer.Animate when the panel opens.
/// </summary>
public abstract class DataShowerDescr : MonoBehaviour
{
    public abstract void OnClose();

    public virtual bool resetSize { get => true; }
}

public class DataShower : MonoBehaviour
{

    /// <summary>
    /// Priority per panel type; higher wins, equal allows replacement. ShowLabel looks up both
    /// types, so a panel type missing here throws once another panel is open.
    /// </summary>
    private static Dictionary<Type, int> order = new Dictionary<Type, int>();

    private DataShowerDescr[] descriptors;

    DataShowerDescr currDescriptor;

    /// <summary>
    /// Seconds left before a delayed hide; -1 means none pending.
    /// </summary>
    private float timer = -1;

    static DataShower()
    {
        order.Add(typeof(TableDescriptor), 10);
        order.Add(typeof(PoilDescriptor), 0);
        order.Add(typeof(MailDialog), 20);
        order.Add(typeof(StatsDialog), 11);
        order.Add(typeof(ReminderDialog), 30);
        order.Add(typeof(AskDialog), 30);
        order.Add(typeof(GasStationDialog), 20);
    }

    private void FixedUpdate()
    {
        if (timer > 0)
        {
            timer -= Time.fixedDeltaTime;
            if (timer <= 0)
            {
                HideLabel(client, -1);
                timer = -1;
            }
        }
    }
    UIAnimer.AnimDescriptor currcode;

    public AnimationCurve curve;

    UnityEngine.Object client;

    UIAnimer animer;

    private void Start()
    {
        // Every child must carry a DataShowerDescr, since the loop below uses each entry's
        // gameObject.
        descriptors = new DataShowerDescr[transform.childCount];
        for (int i = 0; i < descriptors.Length; i++)
        {
            descriptors[i] = transform.GetChild(i).GetComponent<DataShowerDescr>();
        }
        animer = new UIAnimer(this);
        for (int i = 0; i < descriptors.Length; i++)
        {
            animer.Register(descriptors[i].gameObject);
        }
    }

    public void HideLabel(UnityEngine.Object obj, float timer = -1)
    {
        if (currDescriptor == null || client != obj)
            return;

        if (!gameObject.activeInHierarchy) return;

        // A positive delay only schedules the hide. Example: HideLabel(obj, 1.5) closes after
        // about 1.5 s of fixed steps, unless ShowLabel clears the timer first.
        this.timer = timer;

        if (timer > 0)
            return;


        // Captured because currDescriptor is cleared below while the shrink animation is still
        // running.
        GameObject targ = currDescriptor.gameObject;
        currcode = animer.Animate(currDescriptor.gameObject, (x, y, z) => {
            // Evaluating at 1 - y makes the scale fall as the animation advances; the object is
            // deactivated only when the end callback gets false.
            y = curve.Evaluate(1 - y);
            x[0].localScale = new Vector3(y, y);
        }, 0.2f, (y) => {
            currcode = null;
            if (!y) targ.SetActive(false);
            
        }, true);
        currDescriptor.OnClose();
        currDescriptor = null;
        client = null;
    }

    public T GetLabel<T>() where T : DataShowerDescr
    {
        Type typ = typeof(T);
        for (int i = 0; i < descriptors.Length; i++)
        {
            if (descriptors[i].GetType() == typ)
                return (T)descriptors[i];
        }
        return null;
    }

    public T ShowLabel<T>(UnityEngine.Object obj) where T : DataShowerDescr
    {
        timer = -1;
        // The same client asking again for the open type gets the current panel back without a new
        // animation; the returned value may be null.
        if (client == obj && (currDescriptor == null || currDescriptor.GetType() == typeof(T)))
            return (T)currDescriptor;

        if (currDescriptor != null)
        {

            // Example: with StatsDialog (11) open, asking for TableDescriptor (10) returns null,
            // while MailDialog (20) closes the stats panel.
            if (order[currDescriptor.GetType()] > order[typeof(T)])
                return null;

            // The in-flight animation of the outgoing panel is interrupted before that panel is
            // deactivated.
            if(currcode != null)
            {
                currcode.Interrupt();
                currcode = null;
            }
            currDescriptor.OnClose();
            currDescriptor.gameObject.SetActive(false);
            currDescriptor = null;
        }

        for (int i = 0; i < descriptors.Length; i++)
        {
            if (descriptors[i].GetType() == typeof(T))
            {
                client = obj;
                currDescriptor = descriptors[i];
                currcode = animer.Animate(currDescriptor.gameObject, (x, y, z) => {
                    // The panel is activated inside the first animation step rather than before
                    // Animate.
                    if(z && y == 0) { currDescriptor.gameObject.SetActive(true); }
                    y = curve.Evaluate(y);
                    // Scale grows from 0.7 to 1.0 as the curve goes from 0 to 1.
                    x[0].localScale = new Vector3(0.7f + y * 0.3f, 0.7f + y * 0.3f);
                }, 0.2f, (x) => currcode = null, currDescriptor.resetSize);
                return (T)currDescriptor;
            }
        }

        return null;
    }
} 
