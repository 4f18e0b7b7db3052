using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Create custom highlight object
/// </summary>
public class ItemHighlight : Raycast
{
    public float castDistance = 2.2f; // (default drag distance)
    private bool inited = false;

    public bool outlined = true;

    private ItemDescriptor descr;
    private Outline outline;
    private Dictionary<int, (ItemDescriptor.Code[] codes, Func<GameObject, bool> condition)> conditDatas = new Dictionary<int, (ItemDescriptor.Code[], Func<GameObject, bool>)>();

    /// <summary>
    /// Guarded so SetData can run it early from another component's Awake before this Awake fires.
    /// </summary>
    private void Awake()
    {
        if (inited) return;
        inited = true;
        outline = gameObject.AddComponent<Outline>();
        outline.enabled = false;
        descr = gameObject.AddComponent<ItemDescriptor>();
        descr.codes = new ItemDescriptor.Code[] { new ItemDescriptor.Code(8790, "Interact") };
        descr.typ = CursorType.Take;
        // The dictionary is shared by reference, so later Add and Remove calls reach the
        // descriptor with no further call.
        descr.conditDatas = conditDatas;
    }

    /// <summary>
    /// Update item descriptor data
    /// </summary>
    /// <param name="codes"></param>
    public void UpdateData(ItemDescriptor.Code[] codes, CursorType tk)
    {
        descr.UpdateData(codes, tk);
    }

    /// <summary>
    /// Add new conditing datas (overwritted)
    /// </summary>
    /// <param name="id"></param>
    /// <param name="codes"></param>
    /// <param name="condition"></param>
    public void AddConditionedData(int id, ItemDescriptor.Code[] codes, Func<GameObject, bool> condition)
    {
        // Remove then Add makes a repeated id replace the old entry instead of throwing.
        conditDatas.Remove(id);
        conditDatas.Add(id, (codes, condition));
    }

    /// <summary>
    /// Remove dynamic condition by id
    /// </summary>
    /// <param name="id"></param>
    public void RemoveConditionedData(int id)
    {
        conditDatas.Remove(id);
    }

    /// <summary>
    /// Set descriptor data and raycast data
    /// </summary>
    /// <param name="castDistance"></param>
    /// <param name="codes"></param>
    /// <param name="tk"></param>
    /// <param name="manualtags"></param>
    public void SetData(float castDistance, ItemDescriptor.Code[] codes, CursorType tk = CursorType.Default, string[] manualtags = null)
    {
        // Ensures the outline and descriptor exist even when called before this component's own
        // Awake.
        Awake();
        // A null manualtags keeps the current tags.
        if (manualtags != null)
            this.manualtags = manualtags;
        this.castDistance = castDistance;
        descr.codes = codes;
        descr.typ = tk;
    }

    private bool locked = false;

    /// <summary>
    /// Lock casting state
    /// </summary>
    /// <param name="state"></param>
    public void Lock(bool state)
    {
        if (state)
        {
            // Unlocks first, because EndRaycast does nothing while locked; this hides the outline
            // and label before locking.
            locked = false;
            EndRaycast(0);
        }
        locked = state;
    }

    public override void DuringCast(float dist)
    {
        if (locked) return;
        // Beyond range the outline and label are hidden, but the look continues, so they come back
        // on stepping closer.
        if (dist > castDistance)
        {
            if (outline.enabled)
                outline.enabled = false;
            descr.Hide();
        }
        else
        {
            descr.Show();
            if (!outline.enabled)
                outline.enabled = outlined;
        }
    }

    public override void EndRaycast(float dist)
    {
        if (locked) return;
        descr.Hide();
        outline.enabled = false;
    }

    public override void OnRaycast(float dist)
    {
    }
}
