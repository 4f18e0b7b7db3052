/*
 * Shows or hides an object at the request of CellLODManager, either by setting the enabled
 * property of listed components through reflection or by toggling the whole GameObject. OnEnable
 * and OnDisable register and unregister it with the manager, Lock removes it from that cycle, and
 * the transport commands disable the component. The notify flag marks an enable or disable caused
 * by its own GameObject toggle, so that toggle does not unregister or re-register it.
 */
using System;
using System.Reflection;
using UnityEngine;
using System.Collections.Generic;

public class CellLOD : CommandReceiver
{
    public int cellView = 2;
    public Component[] hideComponents;

    [SerializeField]
    private bool hdGmobj;
    /// <summary>
    /// Raised only on a change of state, before the show action runs.
    /// </summary>
    public event System.Action<bool> onShow = delegate { };
    private PropertyInfo[] myProps;

    public bool showed
    {
        get;
        private set;
    } = true;

    public bool hideGameObject
    {
        get => hdGmobj;
        set
        {
            hdGmobj = value;
            act = defShow;
            if (hdGmobj)
                act = defShowGameObject;
        }
    }

    public CellLODManager.Cell mycell;

    private bool locked = false;
    private CellLODManager manager;
    private Action<bool> act;
    private bool notify = false;

    /// <summary>
    /// Shared by all instances, so each component type's enabled property is looked up only once.
    /// </summary>
    private static Dictionary<Type, PropertyInfo> cachedProps = new Dictionary<Type, PropertyInfo>();

    private void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        // Going through the setter picks act from the serialized flag.
        hideGameObject = hdGmobj;
        manager = Sing<CellLODManager>.get;
        if (hideComponents != null && hideComponents.Length > 0)
        {
            myProps = new PropertyInfo[hideComponents.Length];
            Utils.Modify(hideComponents, (x, y) =>
            {
                Type t = x.GetType();
                if (!cachedProps.ContainsKey(t))
                {
                    cachedProps.Add(t, t.GetProperty("enabled"));
                }
                myProps[y] = cachedProps[t];

            });
            
        }
    }

    private void OnEnable()
    {
        if (locked)
            return;
        // An enable caused by defShowGameObject only clears the flag; any other enable registers
        // after a delay of 1.
        if (notify)
        {
            notify = false;
        }
        else
            RegisterPos(1f);
    }

    public override void OnReceiveCommand(string tag, object source, object arg)
    {
        switch (tag)
        {
            case "transport":
                // Disabling the component runs OnDisable, which unregisters it unless it is
                // locked.
                enabled = false;
                break;
            case "detransport":
                enabled = true;
                break;
        }
    }

    public override void OnReceiveCommand(KeyCode code, object source, object arg)
    {
        
    }

    public override KeyCode[] kcodes => new KeyCode[0];

    public override string[] rTag => new string[] { "transport", "detransport" };

    public void RegisterPos()
    {
        manager.RegisterCellLOD(this, 0f);
    }

    public void RegisterPos(float delay)
    {
        manager.RegisterCellLOD(this, delay);
    }

    /// <summary>
    /// Locking removes it from the manager and unlocking registers it at once; repeating the
    /// current state does nothing.
    /// </summary>
    public void Lock(bool state)
    {
        if (state != locked)
        {
            if(state)
                manager.DestroyCellLOD(this);
            else
                RegisterPos();
        }
        locked = state;
    }
    private void OnDisable()
    {
        if (locked)
            return;
        if (notify)
        {
            notify = false;
            return;
        }
        if (manager != null)
            manager.DestroyCellLOD(this);
    }

    private void OnDestroy()
    {
        if (locked)
            return;
        if (manager != null)
            manager.DestroyCellLODTotal(this);
    }

    public void Show(bool show)
    {
        // act runs only on a change of state, so repeated calls with the same value do no
        // reflection or activation.
        if (show!=showed)
        {
            onShow(show);
            act(show);
        }
        showed = show;
    }

    private void defShow(bool show)
    {
        for (int i = 0; i < myProps.Length; i++)
        {
            myProps[i].SetValue(hideComponents[i], show);
        }
    }

    private void defShowGameObject(bool show)
    {
        // Set before SetActive so the OnEnable or OnDisable that follows sees it.
        notify = true;
        gameObject.SetActive(show);
    }
}
